/*
 * Shows a notification for each incoming call while it rings, for a contact's call or a call-queue
 * call. Init hooks two static handlers to the call events; they move to the UI thread and pass
 * each call to ManageAlerter. ManageAlerter keeps the open alerters in a static dictionary keyed
 * by call id: it opens one through Create when an incoming call starts alerting and display is
 * allowed, rebuilds it while the call keeps alerting, and closes it once the call leaves that
 * state. Refresh fills the panel either with a browser on a configured address or with elements
 * laid out from an XML template. Both ways pass their text through replaceTags, which fills
 * [-Tag-] placeholders with contact, current-user, call and server values. Buttons and list links
 * can start a program and open an address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using TWS_Constants;
using TWS_ContextPO;
using DorsaLix;
using TWS_Interface;
using TWS_Logger;
using TWS_Models;
using TWS_Models.Launch;
using TWS_Models.PhoneQueues;
using DradeNix;
using WPFLocalizeExtension.Engine;
using Telvirex.TWS.GenericClass;
using System.Net;
using System.Threading.Tasks;
using System.Diagnostics;
using Microsoft.Controls.Internal;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace SOLRIREN.Alerter
{
    public partial class Alerter : UserControl, INotificationToaster
    {
        private AlerterBuilder alerterBuilder = new AlerterBuilder();
        /// <summary>
        /// Shared by every alerter, because ScreenDisplay and ScreenPosition read these statics on
        /// each access. SetOption changes them, and ManageAlerter sets both from the configuration
        /// before it opens each new alerter.
        /// </summary>
        private static EScreenDisplay _screenDisplay = EScreenDisplay.PRIMARY;
        private static EScreenPosition _screenPosition = EScreenPosition.RIGHT;

        /// <summary>
        /// Create always overwrites this with the call id, even when that id is null. The random
        /// value therefore lasts only for alerters built directly with the constructor.
        /// </summary>
        private string _id = Guid.NewGuid().ToString();
        // Set while the tags of the "url" mode's address are filled: replaceTag then escapes
        // each value, so that it stays one value of the address.
        private bool _escapeTagValues;
        /// <summary>
        /// Chooses what the answer button does: CONTACT answers the call, and CALLQUEUE diverts it
        /// from the queue.
        /// </summary>
        private EAlerterType _alerterType;

        /// <summary>
        /// Open alerters keyed by call id (Id). ManageAlerter reads and changes it inside a lock on
        /// _locker, and close removes the alerter's own entry.
        /// </summary>
        private static Dictionary<string, Alerter> _tampon = new Dictionary<string, Alerter>();
        private static object _locker = new object();

        #region constructors & destructors

        public Alerter()
        {
            InitializeComponent();
        }
        #endregion constructors & destructors

        /// <summary>
        /// Must run before any alerter can appear. Each call adds the two handlers again, so a
        /// second call would make every event reach ManageAlerter twice.
        /// </summary>
        public static void Init()
        {
            CContextPO.Controllers.Events.CallEvent += Events_CallEvent;
            CContextPO.Controllers.Events.CallQueueEvent += Events_CallQueueEvent;
        }

        /// <summary>
        /// Rebuilds the content from scratch on each call, so ManageAlerter can call it again while
        /// the call rings. Any exception is logged, and the panel keeps whatever was added before
        /// the failure.
        /// </summary>
        public void Refresh(CContact person, ICallBinding connection)
        {
            try
            {
                AlerterPanelRoot.Children.Clear();

                // ButtonAnswerCall_Click casts this binding to CGenericConnection to get the
                // connection id and the device number.
                this.DataContext = connection;

                string mode = CDataUtils.AlerterInformation.AlerterMode;

                // Only "url" selects the browser. Any other value, null included, falls to the XML
                // layout.
                switch (mode)
                {
                    case "url":
                        {
                            string url = CDataUtils.AlerterInformation.AlerterUrl;

                            // A blank address leaves the panel empty.
                            if (!string.IsNullOrWhiteSpace(url))
                                buildAlerterUrl(url, person, connection);
                        }
                        break;
                    case "xml":
                    default:
                        {
                            // A blank template leaves the panel empty.
                            string content = CDataUtils.AlerterInformation.GetAlerterContent(person, connection);

                            if (!string.IsNullOrWhiteSpace(content))
                                buildAlerterXml(content, person, connection);
                        }
                        break;
                }


            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// _escapeTagValues is on only around this replaceTags call, so each tag value is escaped
        /// as one part of the address. replaceTags catches its own exceptions, so the flag is
        /// always reset. For example, a Lastname of "Dupont &amp; Fils" goes in as
        /// "Dupont%20%26%20Fils". If the result is not a valid absolute address, new Uri throws and
        /// Refresh logs it.
        /// </summary>
        private void buildAlerterUrl(string url, CContact person, ICallBinding connection)
        {
            _escapeTagValues = true;
            url = replaceTags(url, person, connection);
            _escapeTagValues = false;

            var WBrowser = new System.Windows.Controls.WebBrowser();
            WBrowser.Source = new Uri(url);

            AlerterPanelRoot.Children.Add(WBrowser);
        }

        /// <summary>
        /// Visits every descendant of the root at any depth. A nested element is therefore laid out
        /// too, and its text is also part of its parent's Value. Element names are matched in lower
        /// case, but attribute names must match exactly. Each element is placed at its x and y as a
        /// top-left margin inside AlerterPanelRoot.
        /// </summary>
        private void buildAlerterXml(string content, CContact person, ICallBinding connection)
        {
            CLogger.Info("PersonGuid=" + (person == null ? "" : person.PersonGuid) + " / ConnectionState=" + (connection == null ? "" : connection.m_currentState.ToString()));

            XDocument doc = XDocument.Parse(content);

            foreach (var element in doc.Root.Descendants())
            {
                string elementType = element.Name.ToString().ToLower();
                FrameworkElement elt = null;
                // Bold only when the attribute is exactly "1". Any other value, or no attribute,
                // gives normal weight.
                bool isBold = element.Attributes().Where(a => a.Name == "bold").Select(a => a.Value).FirstOrDefault() == "1" ? true : false;
                // With emptyIfNoMatch="1", a tag whose value is blank, or any tag left unfilled,
                // empties the element's whole text instead of only removing that tag.
                bool retEmptyIfNotMatch = element.Attributes().Where(a => a.Name == "emptyIfNoMatch").Select(a => a.Value).FirstOrDefault() == "1" ? true : false;

                string txt;

                switch (elementType)
                {
                    case "text":
                        {
                            txt = replaceTags(element.Value, person, connection, retEmptyIfNotMatch);

                            elt = new TextBlock();
                            (elt as TextBlock).Text = txt;
                            (elt as TextBlock).FontSize = 16;
                            (elt as TextBlock).Foreground = Brushes.Black;
                            (elt as TextBlock).FontWeight = isBold ? FontWeights.Bold : FontWeights.Normal;
                        }
                        break;
                    case "button":
                        {
                            // The url and exe attributes may hold placeholders in escaped form.
                            // Unescaping them first turns "%5B-Lastname-%5D" back into
                            // "[-Lastname-]" so replaceTags can find it.
                            string url = element.Attributes().Where(a => a.Name == "url").Select(a => a.Value).FirstOrDefault();
                            string exe = element.Attributes().Where(a => a.Name == "exe").Select(a => a.Value).FirstOrDefault();

                            url = url != null ? Uri.UnescapeDataString(url) : null;
                            exe = exe != null ? Uri.UnescapeDataString(exe) : null;

                            CLogger.Info("before replace URL=" + url);

                            // The address is always filled in strict mode: one blank or unknown
                            // tag makes it empty, and an empty address opens nothing.
                            url = replaceTags(url, person, connection, true);
                            exe = AlerterBuilder.replaceCommandLineTags(exe, person, connection);

                            CLogger.Info("after replace URL=" + url + " / IsWellFormed=" + Uri.IsWellFormedUriString(url, UriKind.Absolute));


                            txt = replaceTags(element.Value, person, connection, retEmptyIfNotMatch);

                            // Without an address or a command line, no button is made. The element
                            // is then skipped, but its text has still been filled.
                            if (string.IsNullOrWhiteSpace(url) && string.IsNullOrWhiteSpace(exe))
                                break;

                            // Tag holds the command line that alerterButton_Click starts. The
                            // "_blank" target makes HyperlinkButton.OnClick open the address in a
                            // popup browser rather than the system shell. OnClick raises Click
                            // before it navigates, so a button with both a command and an address
                            // starts the program first and then opens the page.
                            elt = new HyperlinkButton();
                            (elt as HyperlinkButton).Content = txt;
                            (elt as HyperlinkButton).Tag = exe;
                            // Only an absolute address can be opened: a relative or empty one leaves the button
                            // its command only.
                            (elt as HyperlinkButton).NavigateUri = url != null && Uri.IsWellFormedUriString(url, UriKind.Absolute) ? new Uri(url) : null;
                            (elt as HyperlinkButton).Click += alerterButton_Click;
                            (elt as HyperlinkButton).FontSize = 12;
                            (elt as HyperlinkButton).FontWeight = isBold ? FontWeights.Bold : FontWeights.Normal;
                            (elt as HyperlinkButton).TargetName = "_blank";
                            (elt as HyperlinkButton).Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 122, 204));
                            elt.HorizontalAlignment = HorizontalAlignment.Left;
                        }
                        break;
                    case "image":
                        {
                            // The element's text is the image address, filled in strict mode, so
                            // any blank or unfilled tag gives no image.
                            string urlImage = replaceTags(element.Value, person, connection, true);

                            // Relative addresses are accepted here as well, unlike the button's
                            // address.
                            if (!string.IsNullOrWhiteSpace(urlImage) && Uri.IsWellFormedUriString(urlImage, UriKind.RelativeOrAbsolute))
                            {
                                elt = new System.Windows.Controls.Image();
                                (elt as System.Windows.Controls.Image).Source = new BitmapImage(new Uri(urlImage, UriKind.RelativeOrAbsolute));
                            }
                        }
                        break;
                    case "list":
                        {
                            // Unlike the button, this address is filled in lenient mode: unfilled
                            // tags are removed from it rather than emptying it, and its values are
                            // not escaped.
                            string urllist = element.Attributes().Where(a => a.Name == "url").Select(a => a.Value).FirstOrDefault();
                            urllist = urllist != null ? Uri.UnescapeDataString(urllist) : null;
                            urllist = replaceTags(urllist, person, connection);

                            if (!string.IsNullOrWhiteSpace(urllist))
                            {
                                elt = new ScrollViewer();
                                ItemsControl itemControl = new ItemsControl();
                                // The download runs on a worker task, so the alerter opens without
                                // waiting for it; runList adds the links later. The size attribute
                                // sets the link font size and defaults to 12.
                                Task.Factory.StartNew(() => runList(itemControl, urllist, element.Attribute("size") != null ? double.Parse(element.Attribute("size").Value) : 12, isBold));

                                (elt as ScrollViewer).VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                                (elt as ScrollViewer).HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                                (elt as ScrollViewer).Content = itemControl;
                                (elt as ScrollViewer).HorizontalAlignment = HorizontalAlignment.Stretch;
                            }
                        }
                        break;
                    default: break;
                }

                // x and y are required. If either is missing or not a number, the exception ends
                // the loop, Refresh logs it, and only the elements added before it stay.
                if (elt != null)
                {
                    elt.HorizontalAlignment = HorizontalAlignment.Left;
                    elt.VerticalAlignment = VerticalAlignment.Top;

                    // Only Control types (the button and the list's ScrollViewer) take the size
                    // here. TextBlock and Image are not Controls, so a text element keeps its font
                    // size of 16 whatever size says.
                    if (element.Attribute("size") != null)
                    {
                        if (elt is Control)
                            (elt as Control).FontSize = double.Parse(element.Attribute("size").Value);
                    }

                    var x = double.Parse(element.Attribute("x").Value);
                    var y = double.Parse(element.Attribute("y").Value);
                    elt.Margin = new Thickness(x, y, 0, 0);

                    // Width and height are optional; without them the element sizes to its
                    // content.
                    if (element.Attribute("width") != null)
                        elt.Width = double.Parse(element.Attribute("width").Value);

                    if (element.Attribute("height") != null)
                        elt.Height = double.Parse(element.Attribute("height").Value);

                    AlerterPanelRoot.Children.Add(elt);
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread and downloads synchronously. A reply that starts with "error",
        /// in any case, is thrown and logged. Any other non-empty reply must be a JSON array: the
        /// cast throws on anything else, and that is logged too. Each item may carry "label", "url"
        /// and "exe"; a missing label shows "[null]".
        /// </summary>
        private void runList(ItemsControl itemsControl, string url, double itemSize = 12, bool isBold = false)
        {
            try
            {
                WebClient client = new WebClient();
                string result = client.DownloadString(url);

                if (result.ToLower().StartsWith("error"))
                    throw new Exception(result);

                if (!string.IsNullOrEmpty(result))
                {
                    JArray jArray = (JArray)JsonConvert.DeserializeObject(result);

                    if (jArray != null)
                    {
                        List<FrameworkElement> list = new List<FrameworkElement>();

                        // The links are created and added on the UI thread, because itemsControl
                        // belongs to that thread.
                        CApplicationExtensions.ExecOnUiThread(Application.Current, () =>
                        {
                            foreach (var item in jArray)
                            {
                                HyperlinkButton link = new HyperlinkButton();
                                link.Content = item["label"] != null ? item["label"].ToString() : "[null]";
                                // "exe" becomes the link's command line, which alerterButton_Click
                                // runs just as it does for template buttons.
                                link.Tag = (string)item["exe"];
                                link.NavigateUri = item["url"] != null ? new Uri(item["url"].ToString()) : null;
                                link.Click += alerterButton_Click;
                                link.FontSize = itemSize;
                                link.FontWeight = isBold ? FontWeights.Bold : FontWeights.Normal;
                                link.TargetName = "_blank";
                                link.HorizontalAlignment = HorizontalAlignment.Left;
                                link.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 122, 204));
                                link.Margin = new Thickness(0, 0, 0, 6);
                                itemsControl.Items.Add(link);
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// Splits the button's Tag with CUtils.CommandLineToArgs. The first part is the program,
        /// and every later part goes through AlerterBuilder.quoteArgument before they are joined
        /// with single spaces. For example, a Tag of notepad "C:\a b.txt" splits into "notepad" and
        /// C:\a b.txt, and the second part becomes the quoted parameter string. With one part only,
        /// param stays null. Failures are logged.
        /// </summary>
        private void alerterButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string exe = (string)(sender as HyperlinkButton).Tag;

                if (!string.IsNullOrWhiteSpace(exe))
                {
                    string[] arg = CUtils.CommandLineToArgs(exe);
                    string param = null;
                    if (arg.Length > 1)
                    {
                        param = string.Empty;

                        for (int i = 1; i < arg.Length; i++)
                            param += AlerterBuilder.quoteArgument(arg[i]) + " ";

                        param = param.Trim();
                    }
                    Process.Start(arg[0], param);
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// Fills the tags in a fixed order: contact and current-user tags (only when person is
        /// set), then call tags, then ServerName, then [DivertedBy]. Leftover [-…-] tags are
        /// handled last. Say the text is "Call [-Firstname-] ([-Custom9-])", Firstname is "Anna"
        /// and there is no Custom9. In lenient mode, "([-Custom9-])" and its parentheses are
        /// removed, giving "Call Anna". In strict mode the result is empty. On an exception, the
        /// text as filled so far is returned, possibly untrimmed.
        /// </summary>
        private string replaceTags(string text, CContact person, ICallBinding connection, bool returnEmptyIfNotAllReplaced = false)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(text) && person != null)
                {
                    text = CUtils.ReplaceValidXmlCharacters(text);

                    // Contact
                    text = replaceTag(text, "Firstname", person.Firstname, returnEmptyIfNotAllReplaced);
                    text = replaceTag(text, "Lastname", person.Lastname, returnEmptyIfNotAllReplaced);
                    text = replaceTag(text, "CompanyName", person.Company, returnEmptyIfNotAllReplaced);
                    text = replaceTag(text, "Company", person.Company, returnEmptyIfNotAllReplaced);
                    // The picture address gets "&" plus the current tick count, so its value
                    // differs on every call.
                    text = replaceTag(text, "Picture", !string.IsNullOrEmpty(person.Picture) ? person.Picture + "&" + DateTime.Now.Ticks : null, returnEmptyIfNotAllReplaced);
                    // With both names null this gives " ", which counts as blank, so in strict
                    // mode it empties the text.
                    text = replaceTag(text, "DisplayName", person.Firstname + " " + person.Lastname, returnEmptyIfNotAllReplaced);

                    if (person.Phones != null && person.Phones.Count > 0)
                    {
                        // Each phone tag takes the first phone whose key starts with the given
                        // prefix. The older names below reuse the work, mobile and home prefixes.
                        text = replaceTag(text, "AssistantPhone", person.Phones.Where(p => p.Key != null && p.Key.StartsWith("assistant")).Select(p => p.Value).FirstOrDefault(), returnEmptyIfNotAllReplaced);
                        text = replaceTag(text, "StandardPhone", person.Phones.Where(p => p.Key != null && p.Key.StartsWith("standard")).Select(p => p.Value).FirstOrDefault(), returnEmptyIfNotAllReplaced);
                        text = replaceTag(text, "WorkPhone", person.Phones.Where(p => p.Key != null && p.Key.StartsWith("work")).Select(p => p.Value).FirstOrDefault(), returnEmptyIfNotAllReplaced);
                        text = replaceTag(text, "MobilePhone", person.Phones.Where(p => p.Key != null && p.Key.StartsWith("mobile")).Select(p => p.Value).FirstOrDefault(), returnEmptyIfNotAllReplaced);
                        text = replaceTag(text, "HomePhone", person.Phones.Where(p => p.Key != null && p.Key.StartsWith("home")).Select(p => p.Value).FirstOrDefault(), returnEmptyIfNotAllReplaced);
                        text = replaceTag(text, "ProfessionalPhone", person.Phones.Where(p => p.Key != null && p.Key.StartsWith("work")).Select(p => p.Value).FirstOrDefault(), returnEmptyIfNotAllReplaced); // backward-compatibility
                        text = replaceTag(text, "GsmPhone", person.Phones.Where(p => p.Key != null && p.Key.StartsWith("mobile")).Select(p => p.Value).FirstOrDefault(), returnEmptyIfNotAllReplaced); // backward-compatibility
                        text = replaceTag(text, "PersonalPhone", person.Phones.Where(p => p.Key != null && p.Key.StartsWith("home")).Select(p => p.Value).FirstOrDefault(), returnEmptyIfNotAllReplaced); // backward-compatibility
                    }

                    if (person.Emails != null)
                    {
                        for (int i = 0; i < person.Emails.Count; i++)
                        {
                            // The two names count differently: Email0 and Mail1 are both the first
                            // address.
                            text = replaceTag(text, "Email" + i, person.Emails[i].Value, returnEmptyIfNotAllReplaced);
                            text = replaceTag(text, "Mail" + (i + 1), person.Emails[i].Value, returnEmptyIfNotAllReplaced);
                        }
                    }

                    if (person.Urls != null && person.Urls.Count > 0)
                    {
                        for (int i = 0; i < person.Urls.Count; i++)
                            text = replaceTag(text, "Url" + i, person.Urls[i].Value, returnEmptyIfNotAllReplaced);

                        // Url with no number is the first address, the same value as Url0.
                        text = replaceTag(text, "Url", person.Urls[0].Value, returnEmptyIfNotAllReplaced);
                    }

                    if (person.Addresses != null)
                    {
                        for (int i = 0; i < person.Addresses.Count; i++)
                            text = replaceTag(text, "Address" + i, person.Addresses[i].Value, returnEmptyIfNotAllReplaced);
                    }

                    if (person.Customs != null)
                    {
                        for (int i = 0; i < person.Customs.Count; i++)
                        {
                            text = replaceTag(text, "Custom" + i, person.Customs[i].Value, returnEmptyIfNotAllReplaced);
                            // The custom field's label is also a tag name. Because the contact's
                            // fields run before the current user's, a label shared by both takes
                            // the contact's value. A blank label is skipped by replaceTag.
                            text = replaceTag(text, person.Customs[i].Label, person.Customs[i].Value, returnEmptyIfNotAllReplaced);
                            text = replaceTag(text, "Private" + i, person.Customs[i].Value, returnEmptyIfNotAllReplaced); // backward-compatibility
                        }
                    }

                    text = replaceTag(text, "UserGuid", person.Guid, returnEmptyIfNotAllReplaced);
                    text = replaceTag(text, "PersonGuid", person.PersonGuid, returnEmptyIfNotAllReplaced);
                    text = replaceTag(text, "ContactGuid", person.PersonGuid, returnEmptyIfNotAllReplaced);

                    // current User
                    CContact currentUser = CDataUtils.UserProfile.User;

                    if (currentUser != null)
                    {
                        text = replaceTag(text, "MyFirstname", currentUser.Firstname, returnEmptyIfNotAllReplaced);
                        text = replaceTag(text, "MyLastname", currentUser.Lastname, returnEmptyIfNotAllReplaced);
                        text = replaceTag(text, "MyCompany", currentUser.Company, returnEmptyIfNotAllReplaced);
                        text = replaceTag(text, "MyUserGuid", currentUser.Guid, returnEmptyIfNotAllReplaced);
                        text = replaceTag(text, "MyPersonGuid", currentUser.PersonGuid, returnEmptyIfNotAllReplaced);
                        // MyTokenGuid comes from CDataUtils.Token and is filled only when a
                        // current user is set.
                        text = replaceTag(text, "MyTokenGuid", CDataUtils.Token, returnEmptyIfNotAllReplaced);

                        if (currentUser.Devices != null && currentUser.Devices.Count > 0 && currentUser.Devices[0] != null)
                            text = replaceTag(text, "MyDevice", currentUser.Devices[0].Number, returnEmptyIfNotAllReplaced);

                        if (currentUser.Phones != null)
                        {
                            // Filled only when a GSM-type phone exists. Otherwise the tag stays in
                            // the text and is handled by the leftover step below.
                            string gsmNumber = currentUser.Phones.Where(p => p.Type == EContactInfoType.GSM).Select(p => p.Value).FirstOrDefault();
                            if (gsmNumber != null)
                                text = replaceTag(text, "MyGsmPhone", gsmNumber, returnEmptyIfNotAllReplaced);
                        }

                        if (currentUser.Emails != null && currentUser.Emails.Count > 0 && currentUser.Emails[0] != null)
                            text = replaceTag(text, "MyEmail", currentUser.Emails[0].Value, returnEmptyIfNotAllReplaced);

                        if (currentUser.Customs != null)
                        {
                            for (int i = 0; i < currentUser.Customs.Count; i++)
                            {
                                text = replaceTag(text, "MyCustom" + i, currentUser.Customs[i].Value, returnEmptyIfNotAllReplaced);
                                text = replaceTag(text, currentUser.Customs[i].Label, currentUser.Customs[i].Value, returnEmptyIfNotAllReplaced);
                                text = replaceTag(text, "MyPrivate" + i, currentUser.Customs[i].Value, returnEmptyIfNotAllReplaced);
                            }
                        }

                        if (currentUser.UserInfos != null)
                        {
                            text = replaceTag(text, "MyUsername", currentUser.UserInfos.Username, returnEmptyIfNotAllReplaced);
                            text = replaceTag(text, "MyCulture", currentUser.UserInfos.Culture, returnEmptyIfNotAllReplaced);
                        }

                        if (currentUser.DirectoryInfos != null)
                        {
                            text = replaceTag(text, "MyExternalKey", currentUser.DirectoryInfos.ExternalKey, returnEmptyIfNotAllReplaced);
                        }
                    }
                }


                //Call

                if (!string.IsNullOrWhiteSpace(text) && connection != null && connection.m_Users != null && connection.m_Users.Length > 0)
                {
                    // PhoneNumber is the first call user's public number. replaceTag also drops
                    // "(*)" or "()" around it when that number is "*" or empty.
                    text = replaceTag(text, "PhoneNumber", connection.m_Users[0].m_publicUserNumber, returnEmptyIfNotAllReplaced);

                    // Prefers the user the call was forwarded to, and otherwise uses the last user
                    // it was redirected to. The display name follows the last-name-first
                    // preference and falls back to that user's number when the name is blank.
                    var user = connection.genericForwardedUser ?? connection.genericLastRedirectedUser;
                    if (user != null)
                    {
                        var displayUserName = CContextPO.Controllers.PreferenceController.IsLastNameFirst == true ? user.Lastname + " " + user.Firstname : user.Firstname + " " + user.Lastname;
                        if (string.IsNullOrWhiteSpace(displayUserName))
                            displayUserName = user.m_publicUserNumber;
                        text = replaceTag(text, "Contact2DisplayName", displayUserName, returnEmptyIfNotAllReplaced);
                        text = replaceTag(text, "Contact2PhoneNumber", user.m_publicUserNumber, returnEmptyIfNotAllReplaced);
                    }
                }

                //ServerName
                text = replaceTag(text, "ServerName", CDataUtils.ServerName, returnEmptyIfNotAllReplaced);

                if (!string.IsNullOrWhiteSpace(text))
                {
                    //Internationalisation
                    text = text.Replace("[DivertedBy]", LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", "DivertedBy", LocalizeDictionary.Instance.Culture));
                }
                // Strict mode empties the text as soon as any "[-" and any "-]" remain anywhere in
                // it. Lenient mode removes each leftover tag with no whitespace inside it,
                // together with the parentheses directly around it.
                if (text != null && returnEmptyIfNotAllReplaced && text.Contains("[-") && text.Contains("-]"))
                    text = string.Empty;
                else if (text != null)
                    text = System.Text.RegularExpressions.Regex.Replace(text, @"\(?" + System.Text.RegularExpressions.Regex.Escape("[-") + @"[^\s]+" + System.Text.RegularExpressions.Regex.Escape("-]") + @"\)?", string.Empty);

                if (text != null) text = text.Trim();
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
            return text;
        }

        /// <summary>
        /// Acts only when the text contains "[-tag-]" with the tag's exact case, because that check
        /// is case-sensitive; the replacement itself ignores case. In strict mode a blank value
        /// empties the whole text, not only the tag, and every later call then sees blank text and
        /// leaves it unchanged. Errors are logged, and the text is returned as it stood.
        /// </summary>
        private string replaceTag(string text, string tag, string value, bool returnEmptyIfNotReplaced = false)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(text) && !string.IsNullOrWhiteSpace(tag) && text.Contains("[-" + tag + "-]"))
                {
                    if (returnEmptyIfNotReplaced && string.IsNullOrWhiteSpace(value))
                        return string.Empty;

                    value = (value ?? string.Empty).Trim();
                    // The contact's own addresses (Url, Picture) stay whole: they can be the address itself.
                    if (_escapeTagValues && !tag.StartsWith("Url") && tag != "Picture")
                        value = Uri.EscapeDataString(value);
                    text = Regex.Replace(text, Regex.Escape("[-" + tag + "-]"), value, RegexOptions.IgnoreCase);

                    if (tag == "PhoneNumber")
                    {
                        // For example, "Anna ([-PhoneNumber-])" with a number of "*" becomes "Anna
                        // (*)" and then "Anna ". The trailing space is trimmed later by
                        // replaceTags.
                        if (value == "*" && text != null && text.Contains("(*)"))
                            text = text.Replace("(*)", "");

                        if (value == string.Empty && text != null && text.Contains("()"))
                            text = text.Replace("()", "");
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
            return text;
        }

        #region events

        /// <summary>
        /// The sender carries the calls as an array. ManageAlerter creates and closes controls, so
        /// the loop runs on the UI thread.
        /// </summary>
        private static void Events_CallEvent(object sender, EventArgs e)
        {
            if (sender != null)
            {
                var gccos = (CGenericCCo[])sender;
                CApplicationExtensions.ExecOnUiThread(Application.Current, () =>
                {
                    foreach (var cco in gccos)
                    {
                        Alerter.ManageAlerter(cco, EAlerterType.CONTACT);
                    }
                });
            }
        }

        /// <summary>
        /// Queued calls are converted with ToGenericCCo and handled like contact calls, but as
        /// CALLQUEUE alerters. ManageAlerter has its own error handling; this try covers only the
        /// cast and the dispatch.
        /// </summary>
        private static void Events_CallQueueEvent(object sender, EventArgs e)
        {
            try
            {
                if (sender != null)
                {
                    var queuedccos = (CGenericQueuedCCo[])sender;
                    CApplicationExtensions.ExecOnUiThread(Application.Current,
                      () =>
                      {
                          foreach (var cco in queuedccos)
                              Alerter.ManageAlerter(cco.ToGenericCCo(), EAlerterType.CALLQUEUE);
                      });
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// Decides from the state of the call's first connection. A known call id that is no longer
        /// alerting is closed and dropped; one that is still alerting is rebuilt with the new data.
        /// An unknown id opens a new alerter only for an incoming alerting call that
        /// canDisplayAlerter allows. Any other event for an unknown id is ignored. The lock keeps
        /// the check and the change of _tampon together.
        /// </summary>
        private static void ManageAlerter(CGenericCCo cco, EAlerterType alerterType)
        {
            try
            {
                lock (_locker)
                {
                    if (_tampon.ContainsKey(cco.m_ccoId))
                    {
                        if (cco.m_Connections[0].m_currentState != EConnectionState.CallStateAlerting)
                        {
                            CNotificationWindow.Close(cco.m_ccoId);
                            _tampon.Remove(cco.m_ccoId);
                        }
                        else
                        {
                            // CopyObject turns the first connection into the CCallEventBinding
                            // that Refresh takes as its binding. The contact shown is the first
                            // user on that connection.
                            var cb = CUtils.CopyObject<CCallEventBinding, CGenericConnection>(cco.m_Connections[0]);
                            _tampon[cco.m_ccoId].Refresh(cco.m_Connections[0].m_Users[0], cb);
                        }
                    }
                    else if (cco.m_Connections[0].m_currentState == EConnectionState.CallStateAlerting && cco.m_Connections[0].m_connectionDirection == EConnectionDirection.ConnectionDirectionIncoming)
                    {
                        if (!canDisplayAlerter(alerterType))
                            return;

                        Alerter pop = null;

                        if (cco.m_Connections[0] != null)
                        {
                            var cb = CUtils.CopyObject<CCallEventBinding, CGenericConnection>(cco.m_Connections[0]);
                            // The connection's device number becomes the queue number, which
                            // setAlerterTitle uses to look up the queue name.
                            pop = Create(alerterType, cb.m_Users[0], cco.m_ccoId, cb, cb.m_deviceNumber);
                        }

                        if (pop != null)
                        {
                            // Stored under pop.Id, which Create set to the call id, so later
                            // events for this call find it.
                            _tampon.Add(pop.Id, pop);
                            Alerter.SetOption((EScreenDisplay)CConfig.Instance.AlerterParameter.AlerterScreenDisplay, (EScreenPosition)CConfig.Instance.AlerterParameter.AlerterScreenPosition);
                            CNotificationWindow.Open(pop);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }
        #endregion events

        #region INotificationToaster Members

        /// <summary>
        /// The key in _tampon and the id that CNotificationWindow.Close uses to find the window.
        /// </summary>
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// The notification window shows this control itself.
        /// </summary>
        public FrameworkElement Content
        {
            get { return this; }
        }

        public ENotificationType NotificationType
        {
            get { return ENotificationType.ALERTER; }
        }

        public int OpeningTime
        {
            get { return 0; }
        }

        /// <summary>
        /// Reads the shared static, so a later SetOption changes what every alerter reports.
        /// </summary>
        public EScreenDisplay ScreenDisplay
        {
            get { return _screenDisplay; }
        }

        public EScreenPosition ScreenPosition
        {
            get { return _screenPosition; }
        }

        #endregion

        #region public properties

        public EAlerterType AlerterType
        {
            get { return _alerterType; }
            set { _alerterType = value; }
        }

        #endregion public properties

        #region public methods

        public static void SetOption(EScreenDisplay screenDisplay)
        {
            _screenDisplay = screenDisplay;
        }

        public static void SetOption(EScreenPosition screenPosition)
        {
            _screenPosition = screenPosition;
        }

        public static void SetOption(EScreenDisplay screenDisplay, EScreenPosition screenPosition)
        {
            _screenDisplay = screenDisplay;
            _screenPosition = screenPosition;
        }

        /// <summary>
        /// Adds up the space around the content panel: top and bottom borders, header, footer, the
        /// title when it is visible, and the panel's top and bottom margins. Create adds this to
        /// the configured content height, so the panel itself gets that height. For example,
        /// borders 1+1, header 30, footer 40, a hidden title and margins 5+5 add 82. The header,
        /// footer and title heights are their set Height values, not measured sizes.
        /// </summary>
        private static double getAlerterAdditionalHeight(Alerter alerter)
        {
            var borderTop = alerter.__alerterBorder.BorderThickness.Top;
            var borderBottom = alerter.__alerterBorder.BorderThickness.Bottom;
            var headerHeight = alerter.__alerterHeader.Height;
            var footerHeight = alerter.__alerterFooter.Height;
            double titleHeight = 0;

            if (alerter.__alerterTitle.Visibility == Visibility.Visible)
                titleHeight = alerter.__alerterTitle.Height;

            var marginTop = alerter.AlerterPanelRoot.Margin.Top;
            var marginBottom = alerter.AlerterPanelRoot.Margin.Bottom;

            return borderTop + borderBottom + headerHeight + footerHeight + titleHeight + marginTop + marginBottom;
        }

        /// <summary>
        /// Same idea for width: the left and right borders plus the panel's left and right margins.
        /// </summary>
        private static double getAlerterAdditionalWidth(Alerter alerter)
        {
            var borderLeft = alerter.__alerterBorder.BorderThickness.Left;
            var borderRight = alerter.__alerterBorder.BorderThickness.Right;
            var marginLeft = alerter.AlerterPanelRoot.Margin.Left;
            var marginRight = alerter.AlerterPanelRoot.Margin.Right;

            return borderLeft + borderRight + marginLeft + marginRight;
        }

        /// <summary>
        /// A queue alerter shows the name of the queue whose device number matches. If no queue
        /// matches, FirstOrDefault returns null, the lookup throws, and no alerter opens for that
        /// call. Other types collapse the title, which also removes its height from
        /// getAlerterAdditionalHeight.
        /// </summary>
        private static void setAlerterTitle(Alerter alerter, EAlerterType alerterType, string queueNumber)
        {
            if (alerterType == EAlerterType.CALLQUEUE)
            {
                var queueName = CContextPO.Controllers.ListQueueController.CPhoneQueues.Where(u => u.Device.Number == queueNumber).FirstOrDefault().Name;
                alerter.title.Text = queueName;
            }
            else
                alerter.__alerterTitle.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Queue alerters are refused when the main window is active and
        /// ShowAlerterForCallQueuesWhenInactivePO is true, when the presence busy status is
        /// "OFFLINE", or when queue alerters are switched off. Contact alerters are refused only
        /// when the alerter is switched off. Any error refuses, and every other case allows.
        /// </summary>
        private static bool canDisplayAlerter(EAlerterType alerterType)
        {
            try
            {
                if (alerterType == EAlerterType.CALLQUEUE && Application.Current.MainWindow.IsActive && CConfig.Instance.AlerterParameter.ShowAlerterForCallQueuesWhenInactivePO == true)
                    return false;

                if (alerterType == EAlerterType.CALLQUEUE && CDataUtils.CurrentTwsPresence != null && CDataUtils.CurrentTwsPresence.StatusBusy == "OFFLINE")
                    return false;

                if (alerterType == EAlerterType.CALLQUEUE && !CConfig.Instance.AlerterParameter.DisplayAlerterForCallQueues)
                    return false;

                if (alerterType == EAlerterType.CONTACT && !CConfig.Instance.AlerterParameter.DisplayAlerter)
                    return false;
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The order of steps matters. The title must be set before the height is summed, because
        /// its visibility changes that sum. Id is set last to the call id, which replaces the
        /// random one.
        /// </summary>
        public static Alerter Create(EAlerterType alerterType, CContact person, string ccoId = null, ICallBinding connection = null, string deviceNumber = null)
        {
            Alerter alerter = new Alerter();
            alerter.Background = new SolidColorBrush(Colors.Beige);
            alerter.AlerterType = alerterType;

            setAlerterTitle(alerter, alerterType, deviceNumber);

            alerter.Width = CDataUtils.AlerterInformation.Width + getAlerterAdditionalWidth(alerter);
            alerter.Height = CDataUtils.AlerterInformation.Height + getAlerterAdditionalHeight(alerter);

            alerter.Refresh(person, connection);

            alerter.Id = ccoId;
            return alerter;
        }

        #endregion public methods

        #region events

        /// <summary>
        /// A contact alerter answers the ringing connection. A queue alerter diverts the call from
        /// the queue using the connection's device number. Nothing happens without a binding, and
        /// errors are logged.
        /// </summary>
        private void ButtonAnswerCall_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DataContext != null)
                {
                    var conId = ((CGenericConnection)DataContext).m_connectionId;
                    var devNumber = ((CGenericConnection)DataContext).m_deviceNumber;
                    switch (AlerterType)
                    {
                        case EAlerterType.CONTACT:
                            CContextPO.Controllers.CTIController.AnswerCall(conId);
                            break;
                        case EAlerterType.CALLQUEUE:
                            CContextPO.Controllers.CTIController.DivertCallFromQueue(conId, devNumber);
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        private void ButtonAlerterCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                close();
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        #endregion events

        /// <summary>
        /// Closes the window by Id and removes its entry from _tampon. Unlike ManageAlerter, this
        /// runs without taking _locker.
        /// </summary>
        private void close()
        {
            CNotificationWindow.Close(Id);
            _tampon.Remove(Id);
        }
    }
}
