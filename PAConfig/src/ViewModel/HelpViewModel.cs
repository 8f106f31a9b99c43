using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using PAConfig.Properties;
using PACommon;
namespace PAConfig.ViewModel
{
    public class HelpViewModel : ViewModelBase
    {
        /// <summary>
        /// Per instance, so once this instance has loaded the EULA, ToggleEulaCommand does not load it
        /// again in this HelpViewModel. A new instance loads its own RtfContent.
        /// </summary>
        private bool _eulaLoaded;

        private string _copyright;

        /// <summary>
        /// The <see cref="EulaLoading" /> property's name.
        /// </summary>
        public const string EulaLoadingPropertyName = "EulaLoading";

        private bool _eulaLoading;

        /// <summary>
        /// The <see cref="RtfContent" /> property's name.
        /// </summary>
        public const string RtfContentPropertyName = "RtfContent";

        private string _rtfContent;

        private RelayCommand<bool> _toggleEulaCommand;

        /// <summary>               
        /// Initializes a new instance of the HelpViewModel class.
        /// </summary>
        public HelpViewModel()
        {
            // The commit version is preferred. The EMT version is used only when that comes back
            // null or empty.
            VersionNumber = CommonFunctions.GetCommitVersion();
            if (string.IsNullOrEmpty(VersionNumber))
            {
                VersionNumber = CommonFunctions.GetEMTVersion();
            }

            ZapVersionNumber = CommonFunctions.GetZapVersion();

                                
            var cpAttributes =
               Assembly
               .GetExecutingAssembly()
               .GetCustomAttributes(typeof(AssemblyCopyrightAttribute), true);

            if (cpAttributes.Length > 0)
            {
                _copyright = ((AssemblyCopyrightAttribute)cpAttributes[0]).Copyright;
            }
        }

        public string VersionNumber { get; }
        public string ZapVersionNumber { get; }


        public string Copyright
        {
            get
            {
                return _copyright + ". " + Strings.HelpViewModel_AboutAllRightsReserved;
            }
        }

        public string Proprietary
        {
            get
            {
                return Strings.HelpViewModel_AboutSelrevelProprietary;
            }
        }

        /// <summary>
        /// Gets the EulaLoading property.
        /// </summary>
        public bool EulaLoading
        {
            get
            {
                return _eulaLoading;
            }

            private set
            {
                Set(EulaLoadingPropertyName, ref _eulaLoading, value);
            }
        }

        /// <summary>
        /// Gets the RtfContent property.
        /// </summary>
        public string RtfContent
        {
            get
            {
                return _rtfContent;
            }

            private set
            {
                Set(RtfContentPropertyName, ref _rtfContent, value);
            }
        }

        /// <summary>
        /// Gets the ToggleEulaCommand.
        /// </summary>
        public RelayCommand<bool> ToggleEulaCommand
        {
            get
            {
                return _toggleEulaCommand ?? (_toggleEulaCommand = new RelayCommand<bool>(
#pragma warning disable IDE0007 // Use implicit type
                    p =>
                    {
                        // The flag is set only when loading completes, so toggling again before
                        // the worker finishes starts a second load.
                        if (_eulaLoaded == false)
                        {
                            LoadEulaDocument(p);
                        }
                    }));
#pragma warning restore IDE0007 // Use implicit type
            }
        }

        /// <summary>
        /// Retrieves current reference to resource for EULA
        /// </summary>
        /// <returns><see cref="Uri"/> to embedded resource</returns>
        private Uri GetResourceUri()
        {
            return new Uri("pack://application:,,,/Documents/EMT Software_End User License Agreement (EULA).rtf", UriKind.Absolute);
        }

        /// <summary>
        /// Load Eula document. This method sets the EulaLoading property to the given value and returns immediately.
        /// Loading is done on a background thread, and the loaded flag is set when completed.
        /// </summary>
        private void LoadEulaDocument(bool p)
        {
            // The parameter is the loading state shown while the worker runs. Passing false shows
            // no loading state.
            EulaLoading = p;
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += Bw_DoWork;
            bw.RunWorkerCompleted += Bw_RunWorkerCompleted;
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// This runs on the thread that started the worker, which is the UI thread when the command
        /// comes from the view, so the bound properties are set there. The handlers are detached so
        /// the worker keeps no reference to this instance.
        /// </summary>
        private void Bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            (sender as BackgroundWorker).DoWork -= Bw_DoWork;
            (sender as BackgroundWorker).RunWorkerCompleted -= Bw_RunWorkerCompleted;

            // If DoWork threw, e.Result throws here, so EulaLoading and _eulaLoaded stay unchanged
            // and a later toggle retries.
            RtfContent = e.Result as string; // e.Result is of type object. needs to be cast as a string
            EulaLoading = false; // show document
            _eulaLoaded = true;
        }

        private void Bw_DoWork(object sender, DoWorkEventArgs e)
        {
            // The pack URI points at a resource built into the application. GetResourceStream
            // returns null when the resource is missing, and the .Stream access then throws inside
            // the worker.
            using (Stream stream = Application.GetResourceStream(GetResourceUri()).Stream)
            {
                // As we are already on a background thread, we'll simply read & return result
                using (StreamReader strRdr = new StreamReader(stream))
                {
                    e.Result = strRdr.ReadToEnd();
                }

            }
        }

    }    
}
