using System.IO;
using System.Threading.Tasks;
using PAConfigData.Interfaces;
using PAConfigData.Providers;

namespace PAConfigModel.Interfaces
{
    /// <summary>
    /// IConfigProjectService extension to deal with reading and saving the project files.
    /// </summary>
    public interface IConfigProjectFileService
    {
        /// <summary>
        /// Read the selected config project file.
        /// </summary>
        /// <param name="projectFile"></param>
        /// <returns></returns>
        IProject ReadProjectFile(FileInfo projectFile);

        /// <summary>
        /// Function to save the element.
        /// </summary>
        /// <param name="projectFile"></param>
        /// <param name="elementName"></param>
        /// <param name="setValue"></param>
        void SaveProjectElementName(FileInfo projectFile, string elementName, object setValue);

        /// <summary>
        /// This save function is used to set the project object. This is how the name, comments, created date, last mod date are saved to the file.
        /// </summary>
        /// <param name="elementName"></param>
        /// <param name="setValue"></param>
        /// <param name="path"></param>
        void SetConfigSystemElement(string elementName, object setValue, string path);

        /// <summary>
        /// Function to set the value of the "system name" and comments.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="path"></param>
        void SetSystemComment(string text, string systemName, string path);

        /// <summary>
        /// Function to set the Project comment field value.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="path"></param>
        void SetProjectComment(string text, string path);

        /// <summary>
        /// Function to save the new project name into config_new_project element.
        /// This is used to construct an alert during Paversion checking.
        /// </summary>
        /// <param name="newProjectName"></param>
        /// <param name="path"></param>
        bool SetProjectName(string newProjectName, string path, bool verifyProjectName = true);

        /// <summary>
        /// This function will read in Ethernet Settings and Zone Information from a running Lake FAP or a Lake Media 004 from the defined IP address.
        /// </summary>
        /// <param name="databasePath"></param>
        /// <param name="parameters"></param>
        Task<bool> AddDataAsync(string databasePath, ProjectParameters parameters);

        /// <summary>
        /// This function is called by the TcpClientReader.Connect() function, which is called (if user chose to do so) via the New Project Wizard.
        /// Call the TcpClientReader functions to create the project file.
        /// </summary>
        /// <returns></returns>
        Task<bool> AddAndGetDataAsync(string ipAddressA, string ipAddressB, string path, string dataPath, bool overWrite);

        /// <summary>
        /// Deletes a project that is deltetd from the Toolbox
        /// </summary>
        /// <returns></returns>
        bool DeleteProjectFromDisk(string projectPath);
    }
}
