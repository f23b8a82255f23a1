/*
 * Code-behind for the popup that takes the TWS status offline with an optional forward number.
 * Confirming updates the status image binding, sends the offline status with the number, closes
 * the modal, and records the number in the saved forward-number history. Closing restores the
 * "OnLine" image binding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using TWS_ContextPO;
using TWS_Models.Launch;
using TWS_Style;

namespace SOLRIREN.Popup
{
	/// <summary>
	/// Logique d'interaction pour ChangeStatus.xaml
	/// </summary>
	public partial class ChangeStatus : UserControl
	{
		public ChangeStatus()
		{
			InitializeComponent();
			// The history keeps the most recent number last, so the last entry is the one offered
			// again.
			this.myForwardNumber.Text = CConfig.Instance.ForwardNumberOnDisconnect.LastOrDefault();
		}

		private void Button_Click_1(object sender, RoutedEventArgs e)
		{
			// A forward notice is shown only for a number with more than one character after
			// trimming.
			if (!String.IsNullOrEmpty(myForwardNumber.Text) && myForwardNumber.Text.Trim().Length > 1)
			{
				statusTWSControl.Instance.ShowForwardInfo(myForwardNumber.Text);
			}

			MainUserControl.Instance.myStatusTWSControl.statusTWS.SetBinding(Image.SourceProperty, "OffLine");

			CContextPO.Controllers.StatusController.SetOfflineStatusTws(myForwardNumber.Text);

			MainUserControl.Instance.ModalWindow.Close(true);


			String number = myForwardNumber.Text.Trim();
			// Removing the number before adding it moves a repeated number to the end instead of
			// storing it twice.
			if (CConfig.Instance.ForwardNumberOnDisconnect.Contains(number))
				CConfig.Instance.ForwardNumberOnDisconnect.Remove(number);
			CConfig.Instance.ForwardNumberOnDisconnect.Add(number);
			CConfig.Instance.Save();
		}

		private void closeButton_Click_1(object sender, RoutedEventArgs e)
		{
			MainUserControl.Instance.myStatusTWSControl.statusTWS.SetBinding(Image.SourceProperty, "OnLine");
			MainUserControl.Instance.ModalWindow.Close(true);
		}
	}
}
