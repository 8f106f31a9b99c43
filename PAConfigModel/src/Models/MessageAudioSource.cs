/*
 * Adds a file index to AudioSource. Every assignment raises a FileIndex change notification, even
 * when the value is unchanged, and the index starts at 0.
 */
using System.ComponentModel.DataAnnotations;

namespace PAConfigModel.Models
{
    public class MessageAudioSource : AudioSource
    {
        private uint _fileIndex = 0;

        [Display(Name = "File Index")]
        public uint FileIndex
        {
            get { return _fileIndex; }
            set
            {
                _fileIndex = value;
                OnPropertyChanged("FileIndex");
            }
        }

    }
}
