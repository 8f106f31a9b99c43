/*
 * Returns projects as IProject: CreateNewProject returns an empty one, and CreateProject returns
 * one with only its name and path set.
 */
using PAConfigData.Interfaces;
using PAConfigData.Projects;

namespace PAConfigData.Factories
{
    /// <summary>
    /// Creates <see cref="Project"/> instances.
    /// </summary>
    public class ProjectFactory : IProjectFactory
    {
        public IProject CreateNewProject() => new Project();

        public IProject CreateProject(string name, string path) => new Project(name, path);
    }
}
