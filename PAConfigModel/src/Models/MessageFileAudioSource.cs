/*
 * Adds a file name to AudioSource. Every assignment raises a FileName change notification, with no
 * check for an unchanged value; the name starts null.
 */
using System.ComponentModel.DataAnnotations;

namespace PAConfigModel.Models
{
    public class MessageFileAudioSource : AudioSource
    {
        
        [Display(Name = "Filename")]
        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                OnPropertyChanged("FileName");
            }
        }
        private string _fileName;
    }
}
