/*
 * Builds a fixed-size WPF Grid that shows data about a contact and a call. In "url" mode the grid
 * holds a web browser opened at a configured address. In any other mode it holds controls
 * described by an XML template. Both paths fill "[-Tag-]" placeholders through replaceTags, which
 * calls replaceTag once per known tag for the contact, the current user, the call's parties and
 * server-wide values. GetAlerterContent reads the preferences and the template, picks the contact
 * and hands off to BuildAlerterPanel. The builder methods add their controls to the static
 * _alerterPanelRoot, which BuildAlerterPanel replaces with a new Grid at the start of each build.
 */
namespace SOLRIREN.Alerter {
    using Telvirex.TWS.GenericClass;
    using Microsoft.Controls.Internal;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Xml.Linq;
    using TWS_Constants;
    using TWS_ContextPO;
    using DorsaLix;
    using TWS_Logger;
    using TWS_Models;
    using TWS_Models.WebManager;
    using WPFLocalizeExtension.Engine;

    public class AlerterBuilder {
        /// <summary>
        /// Panel under construction. buildAlerterUrl and buildAlerterXml add children here, and
        /// BuildAlerterPanel returns this same instance. A later build assigns a new Grid, so grids
        /// already returned keep their children.
        /// </summary>
        static Grid _alerterPanelRoot = new Grid();
        // Set while the tags of the "url" mode's address are filled: replaceTag then escapes
        // each value, so that it stays one value of the address.
        static bool _escapeTagValues;

        /// <summary>
        /// A null or unknown mode falls to the template branch, because a switch on a null string
        /// takes default. A blank address or blank content still yields a sized, empty grid. Any
        /// exception thrown while building, including one from the helpers, is logged and turns the
        /// result into null.
        /// </summary>
        public static Grid BuildAlerterPanel(CAlerterInformation alerterInformation, CContact person, ICallBinding callBinding) {
            try {
                _alerterPanelRoot = new Grid();

                switch (alerterInformation.AlerterMode) {
                case "url":
                    string url = alerterInformation.AlerterUrl;

                    if (!string.IsNullOrWhiteSpace(url)) {
                        buildAlerterUrl(url, person, callBinding);
                    }

                    break;
                default:
                    string content = alerterInformation.GetAlerterContent(person, callBinding);

                    if (!string.IsNullOrWhiteSpace(content)) {
                        buildAlerterXml(content, person, callBinding);
                    }

                    break;
                }

                // The size is applied after the children are added, and it is also applied to an
                // empty grid.
                _alerterPanelRoot.Width = alerterInformation.Width;
                _alerterPanelRoot.Height = alerterInformation.Height;

                return _alerterPanelRoot;
            }
            catch (Exception ex) {
                CLogger.Error(ex);
            }

            return null;
        }

        /// <summary>
        /// The escape flag is true only around this replaceTags call, so tags filled in template
        /// mode are inserted without escaping.
        /// </summary>
        private static void buildAlerterUrl(string url, CContact person, ICallBinding connection) {
            _escapeTagValues = true;
            url = replaceTags(url, person, connection);
            _escapeTagValues = false;

            // new Uri throws on a relative or malformed result. BuildAlerterPanel catches that and
            // returns null.
            WebBrowser alerter = new WebBrowser();
            // The values inserted into the URL are escaped as they are filled in, so a reserved
            // character of a value (& or # for example) cannot change the address's parameters.
            alerter.Source = new System.Uri(url);

            _alerterPanelRoot.Children.Add(alerter);
        }

        /// <summary>
        /// Parses the template and visits every descendant of the root element at any depth, but
        /// not the root itself. Each element name, lowercased, picks a control type, and unknown
        /// names add nothing. All controls share the one grid and are placed by their margins, so
        /// nesting in the XML has no effect on layout.
        /// </summary>
        private static void buildAlerterXml(string content, CContact person, ICallBinding connection) {
            CLogger.Info("PersonGuid=" + (person == null ? "" : person.PersonGuid) + " / ConnectionState=" + (connection == null ? "" : connection.m_currentState.ToString()));

            var root = XDocument.Parse(content).Root;

            foreach (var element in root.Descendants()) {
                string elementType = element.Name.ToString().ToLower();

                FrameworkElement control = null;

                // Only the exact value "1" turns bold on, so "true" leaves the control normal.
                bool isBold = element.Attributes().Where(a => a.Name == "bold").Select(a => a.Value).FirstOrDefault() == "1";

                // With emptyIfNoMatch="1", a text whose tag has no value becomes empty instead of
                // losing only that tag.
                var emptyIfNotFilled = element.Attributes().Where(a => a.Name == "emptyIfNoMatch").Select(a => a.Value).FirstOrDefault() == "1";

                // Gestion du control selon son type
                switch (elementType) {
                case "text":
                    // element.Value joins the text of the element and all of its descendants.
                    string text = replaceTags(element.Value, person, connection, emptyIfNotFilled);
                    control = new TextBlock();
                    (control as TextBlock).Text = text;
                    (control as TextBlock).FontSize = 16;
                    (control as TextBlock).Foreground = Brushes.Black;
                    (control as TextBlock).FontWeight = isBold ? FontWeights.Bold : FontWeights.Normal;
                    break;
                case "button":
                    // The url and exe attributes are percent-decoded before their tags are filled,
                    // so the template may store them encoded.
                    string url = element.Attributes().Where(a => a.Name == "url").Select(a => a.Value).FirstOrDefault();
                    string exe = element.Attributes().Where(a => a.Name == "exe").Select(a => a.Value).FirstOrDefault();

                    url = url == null ? null : Uri.UnescapeDataString(url);
                    exe = exe == null ? null : Uri.UnescapeDataString(exe);

                    CLogger.Info("before replace URL=" + url);
                    // Tags in the address use empty-if-missing: one tag without a value empties
                    // the address and leaves the button with only its command.
                    url = replaceTags(url, person, connection, true);
                    // Each argument of the command is filled and requoted on its own, so a value
                    // containing spaces stays a single argument.
                    exe = replaceCommandLineTags(exe, person, connection);
                    CLogger.Info("after replace URL=" + url + " / IsWellFormed=" + Uri.IsWellFormedUriString(url, UriKind.Absolute));

                    bool emptyIfNotReplaced = element.Attributes().Where(a => a.Name == "emptyIfNoMatch").Select(a => a.Value).FirstOrDefault() == "1";
                    string lbl = replaceTags(element.Value, person, connection, emptyIfNotReplaced);

                    // If both the address and the command end up blank, no button is created for
                    // this element.
                    if (!string.IsNullOrWhiteSpace(url) || !string.IsNullOrWhiteSpace(exe)) {
                        control = new HyperlinkButton();
                        (control as HyperlinkButton).Content = lbl;
                        (control as HyperlinkButton).Tag = exe;
                        // Only an absolute address can be opened: a relative or empty one leaves the button
                        // its command only.
                        (control as HyperlinkButton).NavigateUri = url != null && Uri.IsWellFormedUriString(url, UriKind.Absolute) ? new System.Uri(url) : null;
                        (control as HyperlinkButton).Click += alerterButton_Click;
                        (control as HyperlinkButton).FontSize = 12;
                        (control as HyperlinkButton).FontWeight = isBold ? FontWeights.Bold : FontWeights.Normal;
                        (control as HyperlinkButton).TargetName = "_blank";
                        (control as HyperlinkButton).Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 122, 204));
                        control.HorizontalAlignment = HorizontalAlignment.Left;
                    }
                    break;
                case "image":
                    // A missing tag value empties the address, and then no image is added.
                    // Relative addresses are accepted as well.
                    string imgUri = replaceTags(element.Value, person, connection, true);

                    if (!string.IsNullOrWhiteSpace(imgUri) && Uri.IsWellFormedUriString(imgUri, UriKind.RelativeOrAbsolute)) {
                        control = new Image();
                        (control as Image).Source = new BitmapImage(new Uri(imgUri, UriKind.RelativeOrAbsolute));
                    }
                    break;
                case "list":
                    string urllist = element.Attributes().Where(a => a.Name == "url").Select(a => a.Value).FirstOrDefault();

                    urllist = urllist == null ? null : Uri.UnescapeDataString(urllist);

                    // Unlike the other address tags here, these are filled without
                    // empty-if-missing. Unfilled tags are stripped from the address instead of
                    // blanking it.
                    urllist = replaceTags(urllist, person, connection);

                    if (!string.IsNullOrWhiteSpace(urllist)) {
                        control = new ScrollViewer();

                        var itemControl = new ItemsControl();

                        // Run list
                        Task.Factory.StartNew(() => {
                            // The list's item size defaults to 12 when the element has no size
                            // attribute.
                            runList(itemControl, urllist, element.Attribute("size") != null ? Double.Parse(element.Attribute("size").Value) : 12, isBold);
                        });

                        (control as ScrollViewer).VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                        (control as ScrollViewer).HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                        (control as ScrollViewer).Content = itemControl;
                        (control as ScrollViewer).HorizontalAlignment = HorizontalAlignment.Stretch;
                    }

                    break;
                }

                if (control != null) {
                    control.HorizontalAlignment = HorizontalAlignment.Left;
                    // Further down, a size attribute reaches only Control types such as the
                    // ScrollViewer. TextBlock is not a Control, so text elements keep the 16 set
                    // above.
                    control.VerticalAlignment = VerticalAlignment.Top;

                    // Taille de police
                    if (element.Attribute("size") != null && control is Control) {
                        (control as Control).FontSize = Double.Parse(element.Attribute("size").Value);
                    }

                    // Gestion des positions
                    double x = Double.Parse(element.Attribute("x").Value), y = Double.Parse(element.Attribute("y").Value);
                    // The x and y read just above are required on every control that gets created.
                    // If one is missing, the code throws, BuildAlerterPanel logs it, and the whole
                    // panel comes back as null.
                    control.Margin = new Thickness(x, y, 0, 0);

                    if (element.Attribute("width") != null) {
                        control.Width = Double.Parse(element.Attribute("width").Value);
                    }

                    if (element.Attribute("height") != null) {
                        control.Height = Double.Parse(element.Attribute("height").Value);
                    }

                    // Ajout de l'element
                    _alerterPanelRoot.Children.Add(control);
                }
            }
        }

        /// <summary>
        /// Called on a worker thread. The request is synchronous, and the body must be a JSON array
        /// of objects carrying "label" and "value". A body starting with "error" in any case, a
        /// non-array document, or a failed request is logged, and the list then stays empty.
        /// </summary>
        private static void runList(ItemsControl itemsControl, string url, double itemSize = 12, bool isBold = false) {
            try {
                WebClient wc = new WebClient();

                string download = wc.DownloadString(url);

                // The error text is thrown so the catch below logs it like any other failure.
                if (download.ToLower().StartsWith("error")) {
                    throw new Exception(download);
                }

                if (!string.IsNullOrEmpty(download)) {
                    // A body of "null" deserializes to null and is skipped by the check below. A
                    // JSON object fails the JArray cast and is logged.
                    var jArray = (JArray)JsonConvert.DeserializeObject(download);

                    if (jArray != null) {
                        List<FrameworkElement> list = new List<FrameworkElement>();

                        // Exec on GUI
                        Application.Current.ExecOnUiThread(() => {
                            foreach (JToken token in jArray) {
                                Grid item = new Grid();
                                item.Margin = new Thickness(0, 3, 0, 3);

                                StackPanel panel = new StackPanel();
                                panel.Orientation = Orientation.Horizontal;

                                TextBlock tbl = new TextBlock();
                                tbl.Text = token.Value<string>("label");
                                tbl.TextWrapping = TextWrapping.Wrap;
                                tbl.FontWeight = FontWeights.Normal;
                                tbl.MinHeight = 10;
                                tbl.Padding = new Thickness();
                                tbl.Margin = new Thickness();
                                // Label and link fonts are set slightly below the requested size.
                                // With the default 12, the label gets 10 and the link gets 9.5.
                                tbl.FontSize = itemSize - 2;
                                tbl.FontWeight = isBold ? FontWeights.Bold : FontWeights.Normal;
                                panel.Children.Add(tbl);

                                HyperlinkButton link = new HyperlinkButton();
                                link.Content = token.Value<string>("value");
                                link.TextWrapping = TextWrapping.Wrap;
                                link.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                                link.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                                link.Margin = new Thickness();
                                link.Padding = new Thickness();
                                link.MinHeight = 10;
                                link.FontSize = itemSize - 2.5;
                                link.FontWeight = isBold ? FontWeights.Bold : FontWeights.Normal;
                                link.TargetName = "_blank";
                                panel.Children.Add(link);

                                item.Children.Add(panel);

                                list.Add(item);
                            }

                            // ItemsSource is set once, after every item is built, so the list
                            // appears all at once.
                            itemsControl.ItemsSource = list;
                        });
                    }
                }
            }
            catch (Exception ex) {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// The first part of the stored command line is the program, and the rest are requoted with
        /// quoteArgument and joined by single spaces. If the split yields app.exe, "a b" and c,
        /// newArgs becomes "a b" in quotes followed by c. A lone program gets null arguments.
        /// Failures to start are logged.
        /// </summary>
        private static void alerterButton_Click(object sender, RoutedEventArgs e) {
            try {
                string exe = (string)(sender as HyperlinkButton).Tag;
                CLogger.Info("alerterButton_Click - open exe : " + exe);
                if (!string.IsNullOrWhiteSpace(exe)) {
                    string[] args = CUtils.CommandLineToArgs(exe);

                    string newArgs = null;
                    if (args.Length > 1) {
                        newArgs = string.Empty;
                        for (int i = 1; i < args.Length; i++) {
                            newArgs = newArgs + quoteArgument(args[i]) + " ";
                        }

                        // Trim removes the space left after the last argument.
                        newArgs = newArgs.Trim();
                    }
                    CLogger.Info("args[0] : " + args[0]);
                    CLogger.Info("newArgs : " + newArgs);
                    int exitCode = Process.Start(args[0], newArgs).ExitCode;
                    CLogger.Info("exitCode : " + exitCode);
                }
            }
            catch (Exception ex) {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// A null command line stays null, and a whitespace-only one comes back empty through the
        /// replaceTags call. Otherwise each argument is filled with empty-if-missing. If any
        /// non-blank argument ends empty, the whole command is dropped and the button gets no
        /// command.
        /// </summary>
        internal static string replaceCommandLineTags(string commandLine, CContact person, ICallBinding connection) {
            if (string.IsNullOrWhiteSpace(commandLine)) {
                return replaceTags(commandLine, person, connection, true);
            }

            var parts = new List<string>();
            foreach (string arg in CUtils.CommandLineToArgs(commandLine)) {
                string replaced = replaceTags(arg, person, connection, true);
                if (string.IsNullOrEmpty(replaced) && !string.IsNullOrWhiteSpace(arg)) {
                    // One missing value voids the command instead of shifting the remaining
                    // arguments.
                    return string.Empty;
                }
                // A blank argument is kept as an empty quoted pair, so the argument positions stay
                // the same.
                parts.Add(quoteArgument(replaced ?? string.Empty));
            }

            return string.Join(" ", parts);
        }

        /// <summary>
        /// Quotes an argument so that the Windows command-line parser splits it back to exactly
        /// this string. For example, my dir\ becomes "my dir\\" and a\"b becomes "a\\\"b", each
        /// wrapped in quotes. An empty argument becomes two quotes.
        /// </summary>
        internal static string quoteArgument(string arg) {
            // Backslashes alone need no quoting, because they are literal unless they come right
            // before a quote.
            if (arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '\n', '\v', '"' }) < 0) {
                return arg;
            }

            var sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in arg) {
                if (c == '\\') {
                    backslashes++;
                    continue;
                }
                if (c == '"') {
                    // Before a quote, each pending backslash is doubled and one more escapes the
                    // quote: 1 backslash becomes 3.
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else {
                    // Backslashes not followed by a quote are literal and are copied as they are.
                    sb.Append('\\', backslashes);
                }
                sb.Append(c);
                backslashes = 0;
            }
            // The closing quote follows, so trailing backslashes are doubled to stay literal.
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Tags have the form [-Name-]. Contact and current-user tags are filled only when a
        /// contact is given. Call tags need a call with at least one user, and the server name is
        /// always tried. Leftover tags either empty the whole text (empty-if-missing) or are
        /// stripped. The result is trimmed, and on an exception it is logged and the text reached
        /// so far is returned.
        /// </summary>
        private static string replaceTags(string text, CContact person, ICallBinding connection, bool returnEmptyIfNotAllReplaced = false) {
            try {
                if (!string.IsNullOrWhiteSpace(text) && person != null) {
                    // Replace forbidden characters
                    text = CUtils.ReplaceValidXmlCharacters(text);

                    #region CONTACT

                    text = replaceTag(text, "Firstname", person.Firstname, returnEmptyIfNotAllReplaced);
                    text = replaceTag(text, "Lastname", person.Lastname, returnEmptyIfNotAllReplaced);
                    text = replaceTag(text, "CompanyName", person.Company, returnEmptyIfNotAllReplaced);
                    text = replaceTag(text, "Company", person.Company, returnEmptyIfNotAllReplaced);
                    // Appending the current tick count gives the picture address a different value
                    // on each build.
                    text = replaceTag(text, "Picture", !string.IsNullOrEmpty(person.Picture) ? person.Picture + "&" + DateTime.Now.Ticks : null, returnEmptyIfNotAllReplaced);
                    // With both names null, the value is a single space. replaceTag treats that as
                    // missing, so with empty-if-missing the text becomes empty.
                    text = replaceTag(text, "DisplayName", person.Firstname + " " + person.Lastname, returnEmptyIfNotAllReplaced);

                    // Télépnones
                    if (person.Phones != null && person.Phones.Count > 0) {
                        // Each phone tag takes the first phone whose key starts with the given
                        // word. When the contact has no phones at all, these tags are left for the
                        // leftover handling.
                        text = replaceTag(text, "AssistantPhone", person.Phones.Where(p => p.Key != null && p.Key.StartsWith("assistant")).Select(p => p.Value).FirstOrDefault(), returnEmptyIfNotAllReplaced);
                        text = replaceTag(text, "StandardPhone", person.Phones.Where(p => p.Key != null && p.Key.StartsWith("standard")).Select(p => p.Value).FirstOrDefault(), returnEmptyIfNotAllReplaced);
                        text = replaceTag(text, "WorkPhone", person.Phones.Where(p => p.Key != null && p.Key.StartsWith("work")).Select(p => p.Value).FirstOrDefault(), returnEmptyIfNotAllReplaced);
                        text = replaceTag(text, "MobilePhone", person.Phones.Where(p => p.Key != null && p.Key.StartsWith("mobile")).Select(p => p.Value).FirstOrDefault(), returnEmptyIfNotAllReplaced);
                        text = replaceTag(text, "HomePhone", person.Phones.Where(p => p.Key != null && p.Key.StartsWith("home")).Select(p => p.Value).FirstOrDefault(), returnEmptyIfNotAllReplaced);

                        //Traduction anglaise des tags
                        text = replaceTag(text, "ProfessionalPhone", person.Phones.Where(p => p.Key != null && p.Key.StartsWith("work")).Select(p => p.Value).FirstOrDefault(), returnEmptyIfNotAllReplaced);
                        text = replaceTag(text, "GsmPhone", person.Phones.Where(p => p.Key != null && p.Key.StartsWith("mobile")).Select(p => p.Value).FirstOrDefault(), returnEmptyIfNotAllReplaced);
                        text = replaceTag(text, "PersonalPhone", person.Phones.Where(p => p.Key != null && p.Key.StartsWith("home")).Select(p => p.Value).FirstOrDefault(), returnEmptyIfNotAllReplaced);
                    }

                    // Emails
                    if (person.Emails != null) {
                        // Email tags count from 0 and Mail tags count from 1: Emails[0] fills both
                        // [-Email0-] and [-Mail1-].
                        for (var i = 0; i < person.Emails.Count; i++) {
                            text = replaceTag(text, "Email" + i, person.Emails[i].Value, returnEmptyIfNotAllReplaced);
                            text = replaceTag(text, "Mail" + (i + 1), person.Emails[i].Value, returnEmptyIfNotAllReplaced);
                        }
                    }

                    // Urls
                    if (person.Urls != null && person.Urls.Count > 0) {
                        for (var i = 0; i < person.Urls.Count; i++) {
                            text = replaceTag(text, "Url" + i, person.Urls[i].Value, returnEmptyIfNotAllReplaced);
                        }

                        // The bare [-Url-] tag always takes the first address.
                        text = replaceTag(text, "Url", person.Urls[0].Value, returnEmptyIfNotAllReplaced);
                    }

                    // Adresses
                    if (person.Addresses != null) {
                        for (var i = 0; i < person.Addresses.Count; i++) {
                            text = replaceTag(text, "Address" + i, person.Addresses[i].Value, returnEmptyIfNotAllReplaced);
                        }
                    }

                    // Customs
                    if (person.Customs != null) {
                        for (int i = 0; i < person.Customs.Count; i++) {
                            text = replaceTag(text, "Custom" + i, person.Customs[i].Value, returnEmptyIfNotAllReplaced);
                            // A custom field's label is also a tag name. A blank label is skipped
                            // by replaceTag's check.
                            text = replaceTag(text, person.Customs[i].Label, person.Customs[i].Value, returnEmptyIfNotAllReplaced);
                            text = replaceTag(text, "Private" + i, person.Customs[i].Value, returnEmptyIfNotAllReplaced);
                        }
                    }

                    // Misc
                    text = replaceTag(text, "UserGuid", person.Guid, returnEmptyIfNotAllReplaced);
                    text = replaceTag(text, "PersonGuid", person.PersonGuid, returnEmptyIfNotAllReplaced);
                    text = replaceTag(text, "ContactGuid", person.PersonGuid, returnEmptyIfNotAllReplaced);

                    #endregion

                    #region MY INFORMATION

                    // The current user's tags sit inside the contact block, so they are filled
                    // only when a contact is given.
                    CContact myself = CDataUtils.UserProfile.User;
                    if (myself != null) {
                        text = replaceTag(text, "MyFirstname", myself.Firstname, returnEmptyIfNotAllReplaced);
                        text = replaceTag(text, "MyLastname", myself.Lastname, returnEmptyIfNotAllReplaced);
                        text = replaceTag(text, "MyCompany", myself.Company, returnEmptyIfNotAllReplaced);
                        text = replaceTag(text, "MyUserGuid", myself.Guid, returnEmptyIfNotAllReplaced);
                        text = replaceTag(text, "MyPersonGuid", myself.PersonGuid, returnEmptyIfNotAllReplaced);
                        text = replaceTag(text, "MyTokenGuid", CDataUtils.Token, returnEmptyIfNotAllReplaced);

                        if (myself.Devices != null && myself.Devices.Count > 0 && myself.Devices[0] != null) {
                            // Devices
                            text = replaceTag(text, "MyDevice", myself.Devices[0].Number, returnEmptyIfNotAllReplaced);
                        }

                        // Telephones
                        if (myself.Phones != null) {
                            // If no phone has the GSM type, [-MyGsmPhone-] is not replaced here
                            // and is left to the leftover handling.
                            var gsm = myself.Phones.Where(t => t.Type == EContactInfoType.GSM).Select(t => t.Value).FirstOrDefault();

                            if (gsm != null) {
                                text = replaceTag(text, "MyGsmPhone", gsm, returnEmptyIfNotAllReplaced);
                            }
                        }

                        // Emails
                        if (myself.Emails != null && myself.Emails.Count > 0 && myself.Emails[0] != null) {
                            text = replaceTag(text, "MyEmail", myself.Emails[0].Value, returnEmptyIfNotAllReplaced);
                        }

                        // Customs
                        if (myself.Customs != null) {
                            for (int i = 0; i < myself.Customs.Count; i++) {
                                text = replaceTag(text, "MyCustom" + i, myself.Customs[i].Value, returnEmptyIfNotAllReplaced);
                                text = replaceTag(text, myself.Customs[i].Label, myself.Customs[i].Value, returnEmptyIfNotAllReplaced);
                                text = replaceTag(text, "MyPrivate" + i, myself.Customs[i].Value, returnEmptyIfNotAllReplaced);
                            }
                        }

                        if (myself.UserInfos != null) {
                            text = replaceTag(text, "MyUsername", myself.UserInfos.Username, returnEmptyIfNotAllReplaced);
                            text = replaceTag(text, "MyCulture", myself.UserInfos.Culture, returnEmptyIfNotAllReplaced);
                        }

                        if (myself.DirectoryInfos != null) {
                            text = replaceTag(text, "MyExternalKey", myself.DirectoryInfos.ExternalKey, returnEmptyIfNotAllReplaced);
                        }
                    }

                    #endregion
                }

                #region CALLED PEOPLE

                // [-PhoneNumber-] takes the public number of the call's first user.
                if (!string.IsNullOrWhiteSpace(text) && connection != null && connection.m_Users != null && connection.m_Users.Length > 0) {
                    text = replaceTag(text, "PhoneNumber", connection.m_Users[0].m_publicUserNumber, returnEmptyIfNotAllReplaced);

                    // Récupération du contact redirigé
                    CGenericUser contactCalled = connection.genericForwardedUser != null ? connection.genericForwardedUser : connection.genericLastRedirectedUser;

                    // The forwarded user takes precedence over the last redirected one. The name
                    // order follows the last-name-first preference, and a blank name falls back to
                    // the public number.
                    if (contactCalled != null) {
                        var displayname = CContextPO.Controllers.PreferenceController.IsLastNameFirst == true ? contactCalled.Lastname + " " + contactCalled.Firstname : contactCalled.Firstname + " " + contactCalled.Lastname;

                        if (string.IsNullOrWhiteSpace(displayname)) {
                            displayname = contactCalled.m_publicUserNumber;
                        }

                        text = replaceTag(text, "Contact2DisplayName", displayname, returnEmptyIfNotAllReplaced);
                        text = replaceTag(text, "Contact2PhoneNumber", contactCalled.m_publicUserNumber, returnEmptyIfNotAllReplaced);
                    }
                }

                #endregion

                #region GLOBALS

                // Runs even without a contact or a call.
                text = replaceTag(text, "ServerName", CDataUtils.ServerName, returnEmptyIfNotAllReplaced);

                // Chaines en dur
                if (!string.IsNullOrWhiteSpace(text)) {
                    // [DivertedBy] uses plain brackets. The leftover handling below never strips
                    // it, so it is replaced only here, with the localized text.
                    text = text.Replace("[DivertedBy]", LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", "DivertedBy", LocalizeDictionary.Instance.Culture));
                }

                // Effacement des [-tags-] non remplacés
                if (text != null && returnEmptyIfNotAllReplaced && text.Contains("[-") && text.Contains("-]")) {
                    // In empty-if-missing mode, any leftover [-...-] marker blanks the whole text.
                    text = string.Empty;
                }
                else if (text != null) {
                    // Strips each leftover tag together with parentheses directly around it: "Call
                    // ([-Mobile-])" becomes "Call ", and the trim below leaves "Call".
                    text = System.Text.RegularExpressions.Regex.Replace(text, @"\(?" + Regex.Escape("[-") + "[^\\s]+" + Regex.Escape("-]") + @"\)?", string.Empty);
                }

                // Trim final
                if (text != null) {
                    text = text.Trim();
                }

                #endregion
            }
            catch (Exception ex) {
                CLogger.Error(ex);
            }

            return text;
        }

        /// <summary>
        /// The presence check is case-sensitive, but the replacement ignores case. Text holding
        /// only [-firstname-] is untouched by "Firstname", but once [-Firstname-] is present,
        /// [-FIRSTNAME-] is replaced too. In empty-if-missing mode, a blank value returns an empty
        /// string for the whole text, not just for the tag.
        /// </summary>
        private static string replaceTag(string text, string tag, string value, bool returnEmptyIfNotReplaced) {
            try {
                if (!string.IsNullOrWhiteSpace(text) && !string.IsNullOrWhiteSpace(tag) && text.Contains("[-" + tag + "-]")) {
                    if (returnEmptyIfNotReplaced && string.IsNullOrWhiteSpace(value)) {
                        return string.Empty;
                    }

                    var search = Regex.Escape("[-" + tag + "-]");

                    // Nettoyage
                    if (value == null)
                        value = string.Empty;

                    // Surrounding spaces of the value are dropped before insertion.
                    value = value.Trim();

                    // The contact's own addresses (Url, Picture) stay whole: they can be the address itself.
                    if (_escapeTagValues && !tag.StartsWith("Url") && tag != "Picture") {
                        value = Uri.EscapeDataString(value);
                    }

                    // Remplacement
                    text = System.Text.RegularExpressions.Regex.Replace(text, search, value, RegexOptions.IgnoreCase);

                    // Traitements spécifiques des parenthèse pour PhoneNumber
                    if (tag == "PhoneNumber") {
                        // A "*" number inside parentheses leaves "(*)", which is removed. An empty
                        // number leaves "()", which is also removed: "Call ([-PhoneNumber-])"
                        // becomes "Call ".
                        if (value == "*" && text != null && text.Contains("(*)")) {
                            text = text.Replace("(*)", "");
                        }

                        if (value.Trim() == string.Empty && text != null && text.Contains("()")) {
                            text = text.Replace("()", "");
                        }
                    }

                    return text;
                }
            }
            catch (Exception ex) {
                CLogger.Error(ex);
            }

            return text;
        }

        /// <summary>
        /// Reads the mode, address and size from preferences and fetches the template from the web
        /// service on every call. Width or height that cannot be parsed is logged and gives null.
        /// Without a call, the selected contact is shown. With a call, the call's first user is
        /// shown.
        /// </summary>
        public static Grid GetAlerterContent(ICallBinding establishedCall) {
            try {
                var alerterMode = CContextPO.Controllers.PreferenceController.GetParameter<string>("AlerterMode");
                var alerterUrl = CContextPO.Controllers.PreferenceController.GetParameter<string>("AlerterUrl");
                var alerterWidth = CContextPO.Controllers.PreferenceController.GetParameter<string>("AlerterWidth");
                var alerterHeight = CContextPO.Controllers.PreferenceController.GetParameter<string>("AlerterHeight");

                var alerterInformation = new CAlerterInformation();
                alerterInformation.AlerterTemplate = CWebServicesManager.Instance.User.Client.TWS_GetMyAlerter(CDataUtils.Token);
                alerterInformation.AlerterMode = alerterMode;
                alerterInformation.AlerterUrl = alerterUrl;
                alerterInformation.Width = Double.Parse(alerterWidth);
                alerterInformation.Height = Double.Parse(alerterHeight);

                CContact user = establishedCall == null ? CContextPO.Controllers.ContactsController.SelectedContact : establishedCall.m_Users[0];

                return BuildAlerterPanel(alerterInformation, user, establishedCall);
            }
            catch (Exception ex) {
                CLogger.Error(ex);
            }

            return null;
        }
    }
}
