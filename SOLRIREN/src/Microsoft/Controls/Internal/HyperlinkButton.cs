using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Ink;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Windows.Automation;
using TWS_Logger;

namespace Microsoft.Controls.Internal
{
    [TemplatePart(Name = "HyperlinkControl", Type = typeof(ContentControl))]
    public class HyperlinkButton : ButtonBase
    {
        private ContentControl hyperlinkControl;
        // The page opened by the last click with a target name; the next click closes it.
        private Popup popup;

        #region NavigateUriProperty

        #region NavigateUri

        [Category("Navigation")]
        public Uri NavigateUri
        {
            get { return (Uri)GetValue(NavigateUriProperty); }
            set { SetValue(NavigateUriProperty, value); }
        }

        public static readonly DependencyProperty NavigateUriProperty =
            DependencyProperty.Register("NavigateUri",
                                        typeof(Uri),
                                        typeof(HyperlinkButton),
                                        new PropertyMetadata((Uri)null));

        #endregion

        #endregion NavigateUriProperty

        #region TargetNameProperty

        #region TargetName

        [Category("Navigation")]
        public string TargetName
        {
            get { return (string)GetValue(TargetNameProperty); }
            set { SetValue(TargetNameProperty, value); }
        }

        public static readonly DependencyProperty TargetNameProperty =
            DependencyProperty.Register("TargetName",
                                        typeof(string),
                                        typeof(HyperlinkButton),
                                        new PropertyMetadata((string)null));

        #endregion

        #endregion TargetNameProperty

        #region TextWrappingProperty

        /// <summary>
        /// How the link text wraps in the default template.
        /// </summary>
        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        public static readonly DependencyProperty TextWrappingProperty =
            DependencyProperty.Register("TextWrapping",
                                        typeof(TextWrapping),
                                        typeof(HyperlinkButton),
                                        new PropertyMetadata(TextWrapping.NoWrap));

        #endregion TextWrappingProperty

        #region Behavioral Properties

        /// <summary>
        /// Contains a Boolean value indicating whether the HyperlinkButton is raising Microsoft 
        /// UI Automation events about the losing of the mouse capture when the mouse is pressed and no Click event occurs. 
        /// The default value is false.
        /// </summary>
        [Bindable(true), Category("Behavior")]
        public bool ShouldRaiseAutomationLostMouseCaptureEvent
        {
            get { return (bool)GetValue(ShouldRaiseAutomationLostMouseCaptureEventProperty); }
            set { SetValue(ShouldRaiseAutomationLostMouseCaptureEventProperty, value); }
        }

        /// <summary>
        /// Gets or sets a Boolean value indicating whether UI Automation events 
        /// will be raised when the mouse is captured without the click occurring. The default is false.
        /// When true, the HyperlinkButton will raise a Microsoft UI Automation invoke pattern event 
        /// when mouse is captured and then lost as if the HyperlinkButton was pressed. Set this property to true 
        /// when the value of the ButtonBase.ClickMode property is Press or Hover.
        /// </summary>
        /// <remarks>
        /// This property exists primarily for when a HyperlinkButton is pressed but the mouse is lost without the 
        /// Click event occurring. This will typically occur if the mouse is removed from the display while held down. 
        /// </remarks>
        public static readonly DependencyProperty ShouldRaiseAutomationLostMouseCaptureEventProperty =
            DependencyProperty.Register("ShouldRaiseAutomationLostMouseCaptureEvent",
                                        typeof(bool),
                                        typeof(HyperlinkButton),
                                        null);

        #endregion Behavioral Properties

        /// <summary>
        /// Initializes a new instance of the HyperlinkButton class.
        /// </summary>
        public HyperlinkButton()
        {
            DefaultStyleKey = typeof(HyperlinkButton);
        }

        #region Protected Methods

        #region OnClick

        /// <summary>
        /// Fires actions when the HyperlinkButton is clicked.
        /// </summary>
        protected override void OnClick()
        {
            base.OnClick();
            if (NavigateUri != null)
            {

                string targetName = TargetName;
                if (string.IsNullOrEmpty(targetName))
                {
                    targetName = "_self";
                }

                targetName = targetName.ToLower();

                if (targetName == "_self")
                {
                    try
                    {
                        ProcessStartInfo startInfo = null;
                        string url = NavigateUri.ToString();
                        if (url != null && url.StartsWith("file://"))
                        {
                            string path = NavigateUri.Host + ":" + Uri.UnescapeDataString(NavigateUri.AbsolutePath).Replace("/", "\\");
                            startInfo = new ProcessStartInfo(path);
                            startInfo.UseShellExecute = true;
                        }
                        else
                        {
                            startInfo = new ProcessStartInfo(NavigateUri.AbsoluteUri);
                            startInfo.UseShellExecute = true;
                        }
                        if (startInfo != null)
                            Process.Start(startInfo);
                    }
                    catch (Exception ex)
                    {
                        CLogger.Error(ex);
                    }
                }
                else
                {
                    // The page of an earlier click is closed, and its browser released, before
                    // another one is opened.
                    if (popup != null)
                    {
                        popup.IsOpen = false;
                        ((System.Windows.Controls.WebBrowser)popup.Child).Dispose();
                    }

                    var pop = new Popup();
                    var browser = new System.Windows.Controls.WebBrowser();

                    browser.Source = NavigateUri;

                    pop.Child = browser;
                    pop.HorizontalOffset = 150;
                    pop.VerticalOffset = 150;
                    pop.Height = 850;
                    pop.Width = 850;
                    pop.IsOpen = true;
                    popup = pop;

                }
            }
        }

        #endregion OnClick

        #region OnApplyTemplate

        /// <summary>
        /// Gets the template parts once the control template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            hyperlinkControl = (ContentControl)base.GetTemplateChild("HyperlinkControl");

        }

        #endregion OnApplyTemplate
        #endregion Protected Methods
    }
}
