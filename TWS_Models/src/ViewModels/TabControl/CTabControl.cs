using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using TWS_Models.Contact;
using TWS_Models.Extensions;

namespace TWS_Models.ViewModels.TabControl
{
	/// <summary>
	/// One tab of the contacts manager: a contacts list (Type CONTACTS), the search result or the
	/// relation calls, with the contacts it shows.
	/// </summary>
	public class CTabControl : INotifyPropertyChanged
	{
		#region Private

		private string _name;
		private string _listGuid;
		private bool _isSelected;
		private bool _isVisible;
		private bool _canDeleted;
		private string _filters = string.Empty;
		private ObservableCollection<CContactExt> _contacts;

		#endregion

		#region Setters & Getters

		/// <summary>
		/// Identifies the tab in the strip, unique per tab.
		/// </summary>
		public string Id { get; } = Guid.NewGuid().ToString();

		public CEnum.ETabType Type { get; set; }

		public string Name
		{
			get { return _name; }
			set { _name = value; OnPropertyChanged("Name"); }
		}

		public string ListGuid
		{
			get { return _listGuid; }
			set { _listGuid = value; OnPropertyChanged("ListGuid"); }
		}

		public bool IsSelected
		{
			get { return _isSelected; }
			set { _isSelected = value; OnPropertyChanged("IsSelected"); }
		}

		public bool IsVisible
		{
			get { return _isVisible; }
			set { _isVisible = value; OnPropertyChanged("IsVisible"); }
		}

		public bool CanDeleted
		{
			get { return _canDeleted; }
			set { _canDeleted = value; OnPropertyChanged("CanDeleted"); }
		}

		public ObservableCollection<CContactExt> Contacts
		{
			get { return _contacts; }
			set { _contacts = value; OnPropertyChanged("Contacts"); }
		}

		#endregion

		#region Methods Public

		/// <summary>
		/// The saved form of the tab, "&lt;listGuid&gt;[true]_&lt;filters&gt;" ("true" when selected),
		/// as the tabs controller reads it back.
		/// </summary>
		public string GetSaveString()
		{
			return ListGuid + (IsSelected ? "true" : string.Empty) + "_" + _filters;
		}

		/// <summary>
		/// Filters restored from the saved form; written back by GetSaveString.
		/// </summary>
		public void SetFilters(string filters)
		{
			_filters = filters ?? string.Empty;
		}

		/// <summary>
		/// Orders the contacts by last name, then first name.
		/// </summary>
		public void SortManager()
		{
			if (_contacts != null)
				_contacts.Sort(u => u.Lastname + " " + u.Firstname, StringComparer.CurrentCultureIgnoreCase);
		}

		#endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string name)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(name));
		}

		#endregion
	}
}
