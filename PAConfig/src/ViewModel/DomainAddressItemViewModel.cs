using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using PACommon;
using PAConfigModel.Models;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Data.DataForm;

namespace PAConfig.ViewModel
{
	public class DomainAddressItemViewModel : ViewModelBase
	{
		private DomainAddressItem _domainAddressItem;
		private DomainAddressItemData domainAddressData;            // working copy of multicast address parameters
		private DomainAddressItemData backupData;
		private int _systemIdIndex;
		private bool _pendingChanges;
		private RelayCommand<EditEndedEventArgs> _editEndedCommand;


		public DomainAddressItemViewModel(DomainAddressItem item)
		{
			_domainAddressItem = item;
			domainAddressData.mcastBaseAddress = _domainAddressItem.MultiCastBaseAddress;
			domainAddressData.mcastRule = _domainAddressItem.MultiCastRule;
			// Struct assignment copies both fields, so later edits to domainAddressData leave this
			// backup holding the starting values until a commit replaces it.
			backupData = domainAddressData;

			// Registered before the request below is sent, so a reply is handled even if it
			// arrives during that Send. The handler stores the index on the UI thread, plus one
			// when the XPath contains "__config#B", e.g. 3 becomes 4 for such an item.
			Messenger.Default.Register<int>(
				this,
				"systemIdIndex",
				(int idx) =>
					DispatcherHelper.CheckBeginInvokeOnUI(
						() =>
							_systemIdIndex = _domainAddressItem.XPath.Contains("__config#B") ? ++idx : idx));

			Messenger.Default.Send(ViewModelMessage.GetSystemIdIndex);
		}

		#region public properties
		public string MultiCastBaseAddress
		{
			get
			{
				return domainAddressData.mcastBaseAddress;
			}
			set
			{
				domainAddressData.mcastBaseAddress = value;
				PendingChanges = true;

				OnPropertyChanged(() => MultiCastBaseAddress);
				OnPropertyChanged(() => MulticastAddress);

				if (MultiCastRule == "multiplied_unicast") return; // setting a unicast address doesn't require multicast base address validation

				if (!Regex.Match(domainAddressData.mcastBaseAddress, @"^(\b(((22[4-9]|23[0-8])\.(([0-1]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5])\.){2}([0-1]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5]))|(239\.([0-1]?[0-9]?[0-9]|2[0-4][0-9]|25[0-4])\.([0-1]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5])\.([0-1]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5]))|(239\.([0-1]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5])\.([0-1]?[0-9]?[0-9]|2[0-4][0-9]|25[0-4])\.([0-1]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5]))|(239\.255\.255\.([0-1]?[0-9]?[0-9]|2[0-1][0-9]|22[0-3])))\b)$").Success
					&& domainAddressData.mcastBaseAddress != "0.0.0.0")
					throw new ValidationException("Invalid address format");
			}
		}

		public string MulticastAddress
		{
			get
			{
				const string baseStr = "Actual Multicast Address:";
				string masterStr; // the multicast address defined by the base address and the mcast rule.

				if (MultiCastRule == "multiplied_unicast")
				{
					return MultiCastBaseAddress ?? "";
				}
				if (MultiCastBaseAddress == "0.0.0.0")
				{
					// The third octet is the system ID index from the messenger, e.g. index 4
					// yields 239.192.4.<1-32>.
					return string.Format("{0} 239.192.{1}.<1-32>", baseStr, _systemIdIndex);
				}

				// is this a valid multicast address for this device?
				else if (!Regex.Match(MultiCastBaseAddress, @"^(\b(((22[4-9]|23[0-8])\.(([0-1]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5])\.){2}([0-1]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5]))|(239\.([0-1]?[0-9]?[0-9]|2[0-4][0-9]|25[0-4])\.([0-1]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5])\.([0-1]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5]))|(239\.([0-1]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5])\.([0-1]?[0-9]?[0-9]|2[0-4][0-9]|25[0-4])\.([0-1]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5]))|(239\.255\.255\.([0-1]?[0-9]?[0-9]|2[0-1][0-9]|22[0-3])))\b)$").Success)
				{
					return "Not a valid Multicast address";
				}
				// int.Parse cannot fail here because the anchored pattern above admits only four
				// dot-separated decimal octets.
				var split = MultiCastBaseAddress.Split('.');
				var b1 = int.Parse(split[0]);
				var b2 = int.Parse(split[1]);
				var b3 = int.Parse(split[2]);
				var b4 = int.Parse(split[3]);

				if (b4 < 225)
					masterStr = string.Format("{0} {1}.{2}.{3}.<{4}-{5}>", baseStr, b1, b2, b3, b4, b4 + 31);
				else if (b3 != 255)
					masterStr = string.Format("{0} {1}.{2}.{3}.{4} - {5}.{6}.{7}.{8}", baseStr, b1, b2, b3, b4, b1, b2, b3 + 1, b4 + 31 - 256);
				else if (b2 != 255)
					masterStr = string.Format("{0} {1}.{2}.{3}.{4} - {5}.{6}.{7}.{8}", baseStr, b1, b2, b3, b4, b1, b2 + 1, 0, b4 + 31 - 256);
				else
					masterStr = string.Format("{0} {1}.{2}.{3}.{4} - {5}.{6}.{7}.{8}", baseStr, b1, b2, b3, b4, b1 + 1, 0, 0, b4 + 31 - 256);

				return masterStr;
			}
		}

		public string MultiCastRule
		{
			get { return domainAddressData.mcastRule; }
			set
			{
				domainAddressData.mcastRule = value;
				OnPropertyChanged(() => UnicastSelected);
				PendingChanges = true;
				// The self-assignment reruns the setter's validation under the new rule; if it
				// throws, the notifications below are skipped.
				MultiCastBaseAddress = domainAddressData.mcastBaseAddress;  // re-validate base address for new multicast rule

				OnPropertyChanged(() => MultiCastRule);
				OnPropertyChanged(() => MulticastAddress);
			}
		}

		public bool PendingChanges
		{
			get
			{
				return _pendingChanges;
			}
			set
			{
				if (_pendingChanges == value)
					return;
				_pendingChanges = value;
				OnPropertyChanged(() => PendingChanges);
			}
		}

		public bool UnicastSelected
		{
			get
			{
				if (MultiCastRule == "multiplied_unicast") return false;
				return true;
			}
		}
        
		public string RootHeader
		{
			get
			{
				if (_domainAddressItem == null)
					return string.Empty;
				return _domainAddressItem.ConfigurationViewHeader;
			}
		}

		public RelayCommand<EditEndedEventArgs> EditEndedCommand
		{
			get { return _editEndedCommand ?? (_editEndedCommand = new RelayCommand<EditEndedEventArgs>(ExecuteEditEndedCommand)); }
		}
		#endregion

		protected override void Dispose(bool disposing)
		{
			Messenger.Default.Unregister<int>(this, "systemIdIndex");
			base.Dispose(disposing);
		}
		#region private methods

		/// <summary>
		/// Cancel restores the backup and Commit pushes the working copy to the model and
		/// messenger. Every action, including any other, ends by clearing PendingChanges.
		/// </summary>
		private void ExecuteEditEndedCommand(EditEndedEventArgs args)
		{
			if (args.EditAction == EditAction.Cancel)
			{
				// Puts the backup rule in place first, so the restored address is checked under the
				// rule it was stored with.
				domainAddressData.mcastRule = backupData.mcastRule;
				MultiCastBaseAddress = backupData.mcastBaseAddress;
				MultiCastRule = backupData.mcastRule;
			}
			else if (args.EditAction == EditAction.Commit)
			{
				_domainAddressItem.MultiCastBaseAddress = MultiCastBaseAddress;
				_domainAddressItem.MultiCastRule = MultiCastRule;
				// A later Cancel now returns to the committed values.
				backupData = domainAddressData;
				SendMultiCastData();
			}

			PendingChanges = false;
		}

		private void SendMultiCastData()
		{
			// Keyed by the item's XPath, with the address first and the rule second in the tuple.
			var updateItem = new KeyValuePair<string, Tuple<string, string>>(_domainAddressItem.XPath, new Tuple<string, string>(MultiCastBaseAddress, MultiCastRule));
			Messenger.Default.Send(updateItem, "setAudioNetworkConfig");
		}

		private struct DomainAddressItemData
		{
			internal string mcastBaseAddress;
			internal string mcastRule;
		}
		#endregion
	}
}
