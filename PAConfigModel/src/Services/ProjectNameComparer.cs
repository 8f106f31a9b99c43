using System.Collections.Generic;
using PAConfigData.Interfaces;

namespace PAConfigModel.Services
{
    /// <seealso cref="System.Collections.Generic.IEqualityComparer{PAConfigData.Interfaces.IProject}" />
    internal class ProjectNameComparer : IEqualityComparer<IProject>
    {
        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="x">The first object to compare.</param>
        /// <param name="y">The second object to compare.</param>
        /// <returns>true if the specified objects are equal; otherwise, false.</returns>
        public bool Equals(IProject x, IProject y)
        {
            // Two nulls count as equal here.
            if (ReferenceEquals(x, y)) return true;
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null)) return false;

            // Ordinal, case-sensitive comparison, so names differing only in case are different
            // projects.
            return x.ProjectName == y.ProjectName;
        }

        /// <summary>
        /// Returns a hash code for the specified object.
        /// </summary>
        /// <param name="project">The Object for which a hash code is to be returned.</param>
        /// <returns>A hash code for the specified object.</returns>
        public int GetHashCode(IProject project)
        {
            if (project == null) return 0;

            // Kept consistent with Equals: equal names give equal hashes, and a null name hashes
            // to 0, the same as a null project.
            int hashProjectName = project.ProjectName == null ? 0 : project.ProjectName.GetHashCode();

            return hashProjectName;
        }
    }
}
