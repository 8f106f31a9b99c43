/*
 * Event data holding only the added project's name, set by the constructor.
 */
using System;

namespace PAConfigModel.Helpers
{
    public class ProjectAddedEventArgs : EventArgs
    {
        public string ProjectName { get; private set; }

        public ProjectAddedEventArgs(string name)
        {
            ProjectName = name;
        }
    }
}
