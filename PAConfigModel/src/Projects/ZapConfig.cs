using GalaSoft.MvvmLight;

namespace PAConfigData.Projects.Systems
{
    /// <summary>
    /// One system of a project: its display name, its configuration database file and comment.
    /// </summary>
    public class ZapConfig : ObservableObject
    {
        private string _name;
        private string _dataBaseFile;
        private string _comment;

        public ZapConfig(string name, string dataBaseFile)
        {
            _name = name;
            _dataBaseFile = dataBaseFile;
        }

        public string Name { get => _name; set => Set(ref _name, value); }
        public string DataBaseFile { get => _dataBaseFile; set => Set(ref _dataBaseFile, value); }
        public string Comment { get => _comment; set => Set(ref _comment, value); }
    }
}
