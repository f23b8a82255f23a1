/*
 * Reusable yes/no dialog hosted in a CPopUp. The caller builds it, sets ParentElement, subscribes
 * to OnConfirmEvent and calls Show. Either button raises the event with a null sender and then
 * closes the popup. OK sets IsOk to true and passes back the user state given to the constructor.
 * Cancel sets IsOk to false and passes no user state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using TWS_Style;

namespace SOLRIREN.Popup
{
	/// <summary>
	/// Logique d'interaction pour Confirmation.xaml
	/// </summary>
	public partial class Confirmation : UserControl
	{
		public event EventHandler<TWS_Models.Utils.ConfirmationEventArgs> OnConfirmEvent;
		/// <summary>
		/// This must be set before Show, which hands it to the popup as its parent.
		/// </summary>
		public FrameworkElement ParentElement;
		TWS_SharedComponents.CPopUp _popUp;
		/// <summary>
		/// This is an opaque caller value that comes back unchanged in the OK event arguments.
		/// </summary>
		private object _userState;

		public Confirmation(string title, string message, Boolean isOkButton = true, Boolean isCancelButton = true, object userState = null)
		{
			InitializeComponent();
			_popUp = new TWS_SharedComponents.CPopUp();
			MyTitle.Text = title;
			MyMessage.Text = message;
			if (!isOkButton)
				Ok.Visibility = Visibility.Collapsed;
			if (!isCancelButton)
				Cancel.Visibility = Visibility.Collapsed;
			_userState = userState;
		}
		public void Show()
		{
			if (_popUp == null)
				_popUp = new TWS_SharedComponents.CPopUp();
			// Calling Show while the popup is already open does nothing, so the content is not
			// attached twice.
			if (!_popUp.isOpen)
			{
				_popUp.Content = this;
				_popUp.Parent = ParentElement;
				_popUp.Show();
			}
		}
		private void Ok_Click(object sender, RoutedEventArgs e)
		{
			if (OnConfirmEvent != null)
			{
				TWS_Models.Utils.ConfirmationEventArgs eventArgs = new TWS_Models.Utils.ConfirmationEventArgs();
				eventArgs.IsOk = true;
				eventArgs.UserState = _userState;
				OnConfirmEvent(null, eventArgs);
			}
			_popUp.Close();
		}

		private void Cancels_Click(object sender, RoutedEventArgs e)
		{
			if (OnConfirmEvent != null)
			{
				TWS_Models.Utils.ConfirmationEventArgs eventArgs = new TWS_Models.Utils.ConfirmationEventArgs();
				eventArgs.IsOk = false;
				OnConfirmEvent(null, eventArgs);
			}
			_popUp.Close();
		}

	}
}
