/*
 * Wraps an ActionCallItem model for a property editor. It exposes the item's header as an editable
 * display name, its comment as editable text, and its user name and view header as read-only
 * values. Getters read straight from the model, so the view model keeps no copy of its own.
 * Setters write to the model and then raise a change notification under the names held in the
 * constants.
 */
using PAConfigModel.Models;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Telerik.Windows.Controls;

namespace PAConfig.ViewModel
{
    public class ActionCallItemViewModel : ViewModelBase
    {
        #region PropertyName Constants

        /// <summary>
        /// These constants must match the property names they notify for, so renaming a property
        /// means changing its constant too.
        /// </summary>
        public const string DisplayNamePropertyName = "DisplayName";

        public const string UserCommentPropertyName = "UserComment";

        public const string UserNamePropertyName = "UserName";

        #endregion // PropertyName Constants

        private readonly ActionCallItem _actionCallItem;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ActionCallItemViewModel"/> class.
        /// </summary>
        /// <param name="actionCallItem">The action call item.</param>
        public ActionCallItemViewModel(ActionCallItem actionCallItem)
        {
            _actionCallItem = actionCallItem;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets or sets device name
        /// </summary>
        [Required(ErrorMessage = "Display Name is required")]
        [Display(Name = "Display Name", Description = "The Display Name of the Device", Prompt = "Enter Display Name", GroupName = "Basic")]
        public string DisplayName
        {
            get
            { return _actionCallItem.Header; }
            set
            {
                // Null or empty input is dropped silently, so the display name cannot be cleared
                // here. The Required attribute only describes this rule to the editor.
                if (string.IsNullOrEmpty(value))
                    return;

                // Writing the current value returns before notifying, so no redundant change event
                // is raised.
                if (_actionCallItem.Header == value)
                    return;

                _actionCallItem.Header = value;
                OnPropertyChanged(DisplayNamePropertyName);
                // The new name is mirrored into DeviceProperties.display after the notification,
                // so the header and the device property end up holding the same text.
                _actionCallItem.DeviceProperties.display = value;

            }
        }

        [Display(Name = "Comment", Description = "Optional Comment", Order = 200, GroupName = "Basic")]
        public string UserComment
        {
            get
            { return _actionCallItem.UserComment; }
            set
            {
                // Unlike DisplayName, any value including null is stored, and the notification is
                // raised even when the value is unchanged.
                _actionCallItem.UserComment = value;
                OnPropertyChanged(UserCommentPropertyName);
            }
        }

        [Display(Name = "Directory Number", Description = "The unique identifier (Directory Number) of the Device", Order = 100, GroupName = "Basic")]
        public string UserName
        {
            get
            { return _actionCallItem.UserName; }
        }

        /// <summary>
        /// Browsable(false) keeps this header out of the generated property editor while bindings
        /// can still read it.
        /// </summary>
        [Browsable(false)]
        public string RootHeader
        {
            get
            {
                return _actionCallItem.ConfigurationViewHeader;
            }
        }

    }
}
