/*
 * Holds a project's name, version texts, creation date and location as a bindable view model. Each
 * setter stores only a changed value and raises PropertyChanged for itself. The setters of the
 * four Required properties also announce IsValid, and Path also announces FullFileName because
 * that value is built from it. Validations supplies the directory check applied to Path.
 */
using GalaSoft.MvvmLight;
using PAConfigData.Properties;
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;

namespace PAConfigData
{
	public partial class Project:ViewModelBase
	{
		private string _ProjectName = string.Empty;
		[Required()]
		public string ProjectName
		{
			get
			{
				return _ProjectName;
			}
			set
			{
				if (value != this._ProjectName)
				{
					this._ProjectName = value;
					this.RaisePropertyChanged();
					this.RaisePropertyChanged(nameof(IsValid));
				}
			}
		}

		private DateTime _CreationDate;
		public DateTime Created
		{
			get
			{
				return _CreationDate;
			}
			set
			{
				if (value != this._CreationDate)
				{
					this._CreationDate = value;
					this.RaisePropertyChanged();
				}
			}
		}


		private string _VersionCreated;
		public string VersionCreated
		{
			get
			{
				return _VersionCreated;
			}
			set
			{
				if (value != this._VersionCreated)
				{
					this._VersionCreated = value;
					this.RaisePropertyChanged();
				}
			}
		}

		/// <summary>
		/// Starts as null, unlike the string.Empty defaults of the other required fields; Required
		/// rejects both null and empty strings.
		/// </summary>
		private string _VersionModified;

		[Required()]
		public string VersionModified
		{
			get
			{
				return _VersionModified;
			}
			set
			{
				if (value != this._VersionModified)
				{
					this._VersionModified = value;
					this.RaisePropertyChanged();
					this.RaisePropertyChanged(nameof(IsValid));
				}
			}
		}

		private string _ConfigFileName = string.Empty;
		[Required()]
		public string ConfigFileName
		{
			get
			{
				return _ConfigFileName;
			}
			set
			{
				if (value != this._ConfigFileName)
				{
					this._ConfigFileName = value;
					this.RaisePropertyChanged();
					this.RaisePropertyChanged(nameof(IsValid));
				}
			}
		}

		private string _Path = string.Empty;
		[Required()]
		[CustomValidation(typeof(Validations), "ValidatePath")]
		public string Path
		{
			get
			{
				return _Path;
			}
			set
			{
				if (value != this._Path)
				{
					this._Path = value;
					this.RaisePropertyChanged();
					this.RaisePropertyChanged(nameof(FullFileName));
					this.RaisePropertyChanged(nameof(IsValid));
				}
			}
		}

		public string FullFileName
		{
			get
			{
				// Combined on each read: for example, Path C:\proj and ConfigFileName a.xml give
				// C:\proj\a.xml, and with Path empty the result is just the file name.
				return System.IO.Path.Combine(this.Path, this.ConfigFileName);
			}
		}

		public override string ToString()
		{
			return this.ProjectName;
		}

		/// <summary>
		/// Shallow copy made by MemberwiseClone: fields are copied as they are without calling any
		/// setter, so no change notification is raised.
		/// </summary>
		public Project Clone()
		{
			return (Project)this.MemberwiseClone();
		}
	}

	internal static class Validations
	{
		public static ValidationResult ValidatePath(string value)
		{
			// Directory.Exists returns false for null, empty or malformed paths, so those values
			// also fail with this message.
			if ((!System.IO.Directory.Exists(value)))
			{
				return new ValidationResult("Directory does not exist");
			}
			return ValidationResult.Success;
		}
	}
}
