/*
 * Finds style assemblies in the program's folder, keeps each style class found there as a
 * CustomStyle in a static collection, and applies one of them to the running WPF application. Load
 * must run before Styles returns anything but null. ActivateStyle accepts any CustomStyle and
 * merges its dictionary into the application resources. It then publishes a ResourceImages object
 * of pack URI strings under the key "Images", adds an implicit Image style and records the style
 * in StyleActivated. The ResourceImages constructor also stores itself in a static field, so after
 * activation the "Images" resource and ResourceImages.Instance refer to the same object.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TWS_Style
{
    /// <summary>
    /// Deriving from ObservableCollection lets a bound list react to Add calls, but all the state
    /// here is static and instances are only built inside Load, where every Add happens before the
    /// collection is published.
    /// </summary>
    public class CustomStyles : ObservableCollection<CustomStyle>
    {
        /// <summary>
        /// Null until Load first succeeds. Each successful Load replaces it with a new collection
        /// rather than changing the old one, so a binding still holding the old reference keeps
        /// showing the old entries.
        /// </summary>
        private static CustomStyles _styles ;
        /// <summary>
        /// Null until ActivateStyle first reaches its last step. If an activation throws partway,
        /// this still names the previously activated style even though the application resources
        /// were already cleared.
        /// </summary>
        private static CustomStyle _styleActivated ;

        public static CustomStyle StyleActivated
        {
            get { return _styleActivated; }
        }

        /// <summary>
        /// Returns null when read before Load.
        /// </summary>
        public static CustomStyles Styles
        {
            get { return _styles; }
        }

        /// <summary>
        /// Scans the program's own folder (not the current working directory) for files matching
        /// "Style*.dll". Each class whose direct base type is ResourceDictionary becomes
        /// one CustomStyle, created with its parameterless constructor. Subclasses of those classes
        /// are skipped because BaseType is compared exactly. A load failure or a GetTypes failure
        /// in any one file propagates out of this method, and Styles then keeps its previous value.
        /// When no file matches, Styles becomes an empty collection.
        /// </summary>
        public static void Load()
        {
            // Filled locally and assigned to _styles only at the end, so readers of Styles never
            // see a partly filled collection.
            var customStyles = new CustomStyles();

            // The entry order of the collection follows the order in which this call returns
            // files, which this code does not sort.
            var dlls = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "Style*.dll");

            foreach (var dllfile in dlls)
            {
                // An assembly loaded here stays loaded for the life of the AppDomain, so calling
                // Load again does not release files that were found earlier.
                Assembly asm = Assembly.LoadFrom(dllfile);

                // GetTypes returns every type defined in the assembly, public or not, so
                // non-public style classes are picked up too.
                foreach (var exportedType in asm.GetTypes())
                {
                    // A matching type that is abstract or lacks a parameterless constructor makes
                    // CreateInstance throw, which aborts the whole Load.
                    if (exportedType.BaseType == typeof(ResourceDictionary))
                    {
                        // Each style dictionary is created once here, and the same instance is
                        // merged again every time this style is activated.
                        ResourceDictionary dic = (ResourceDictionary)Activator.CreateInstance(exportedType);
                        customStyles.Add(new CustomStyle(exportedType.Name, exportedType.Namespace, dic, asm));
                    }
                }
            }

            _styles = customStyles;

        }

        /// <summary>
        /// Replaces the application's resources with those of the given style. Must run where
        /// Application.Current is available and on its UI thread. A null style, or any other
        /// failure, leaves the application partly restyled and reaches the caller as an exception.
        /// </summary>
        public static void ActivateStyle(CustomStyle style)
        {
            // The catch only rethrows with the original stack trace, so exceptions reach the
            // caller exactly as raised.
            try
            {
                // Clear removes every application-level resource, including the "Images" entry and
                // the implicit Image style from a previous activation, so the two Add calls below
                // do not hit duplicate keys. Without it, a second activation would throw on Add.
                Application.Current.Resources.Clear();
                // Without this, the previous style's dictionary would stay merged and still supply
                // every key the new style does not define.
                Application.Current.Resources.MergedDictionaries.Clear();
                // A null style throws here, after both Clear calls have already emptied the
                // application resources. Lookups that find no entry in the application's own
                // Resources fall through to this merged dictionary.
                Application.Current.Resources.MergedDictionaries.Add(style.ResourceDictionary);

                var resourceImages = new ResourceImages
                {
                    Search = "pack://application:,,,/" + style.AssemblyName + ";component/Resources/search.png",
                    Call = "pack://application:,,,/" + style.AssemblyName + ";component/Resources/Phone/call.png",
                    AlternateCall =
                        "pack://application:,,,/" + style.AssemblyName +
                        ";component/Resources/Phone/action/alternateCall.png",
                    AnswerCall =
                        "pack://application:,,,/" + style.AssemblyName +
                        ";component/Resources/Phone/action/answerCall.png",
                    ConfCall =
                        "pack://application:,,,/" + style.AssemblyName +
                        ";component/Resources/Phone/action/confCall.png",
                    DivertCall =
                        "pack://application:,,,/" + style.AssemblyName +
                        ";component/Resources/Phone/action/divertCall.png",
                    HoldCall =
                        "pack://application:,,,/" + style.AssemblyName +
                        ";component/Resources/Phone/action/holdCall.png",
                    RetrieveCall =
                        "pack://application:,,,/" + style.AssemblyName +
                        ";component/Resources/Phone/action/reconnectCall.png",
                    TransfertCall =
                        "pack://application:,,,/" + style.AssemblyName +
                        ";component/Resources/Phone/action/transfertCall.png",
                    NoTransfertCall =
                        "pack://application:,,,/" + style.AssemblyName +
                        ";component/Resources/Phone/action/noTransfertCall.png",
                    Bis = "pack://application:,,,/" + style.AssemblyName + ";component/Resources/Phone/action/bis.png",
                    HangUp =
                        "pack://application:,,,/" + style.AssemblyName + ";component/Resources/Phone/action/hangUp.png",
                    Assistant =
                        "pack://application:,,,/" + style.AssemblyName + ";component/Resources/Phone/type/assistant.png",
                    Gsm = "pack://application:,,,/" + style.AssemblyName + ";component/Resources/Phone/type/gsm.png",
                    Home = "pack://application:,,,/" + style.AssemblyName + ";component/Resources/Phone/type/home.png",
                    Office =
                        "pack://application:,,,/" + style.AssemblyName + ";component/Resources/Phone/type/office.png",
                    Standard =
                        "pack://application:,,,/" + style.AssemblyName + ";component/Resources/Phone/type/standard.png",
                    OnLine =
                        "pack://application:,,,/" + style.AssemblyName + ";component/Resources/Status/Tws/onLine.png",
                    OffLine =
                        "pack://application:,,,/" + style.AssemblyName + ";component/Resources/Status/Tws/offLine.png",
                    Busy = "pack://application:,,,/" + style.AssemblyName + ";component/Resources/Status/Tws/busy.png",
                    OffLineMessagerie =
                        "pack://application:,,,/" + style.AssemblyName +
                        ";component/Resources/Status/Tws/offLineMessagerie.png",
                    Absent =
                        "pack://application:,,,/" + style.AssemblyName + ";component/Resources/Status/Tws/absent.png",
                    CurrentDevice =
                        "pack://application:,,,/" + style.AssemblyName +
                        ";component/Resources/Status/Tws/currentDevice.png",
                    Disconnect =
                        "pack://application:,,,/" + style.AssemblyName + ";component/Resources/Status/Tws/logout.png",
                    CalendarBusy =
                        "pack://application:,,,/" + style.AssemblyName +
                        ";component/Resources/Status/Calendar/presenceBusy.png",
                    CalendarFree =
                        "pack://application:,,,/" + style.AssemblyName +
                        ";component/Resources/Status/Calendar/presenceFree.png",
                    CalendarOutOfOffice =
                        "pack://application:,,,/" + style.AssemblyName +
                        ";component/Resources/Status/Calendar/presenceOutOfOffice.png",
                    CalendarTentative =
                        "pack://application:,,,/" + style.AssemblyName +
                        ";component/Resources/Status/Calendar/presenceTentative.png",
                    AddContact =
                        "pack://application:,,,/" + style.AssemblyName +
                        ";component/Resources/Contact/addContact.png",
                    AddContactTws =
                        "pack://application:,,,/" + style.AssemblyName +
                        ";component/Resources/Contact/addContactTWS.png",
                    ContactsListManager =
                        "pack://application:,,,/" + style.AssemblyName +
                        ";component/Resources/Contact/contactListManager.png",
                    PublicList =
                        "pack://application:,,,/" + style.AssemblyName +
                        ";component/Resources/Contact/publicList.png",
                    NoPublicList =
                        "pack://application:,,,/" + style.AssemblyName +
                        ";component/Resources/Contact/noPublicList.png",
                    PublicListOwner =
                        "pack://application:,,,/" + style.AssemblyName +
                        ";component/Resources/Contact/publicListOwner.png",
                    Mail = "pack://application:,,,/" + style.AssemblyName + ";component/Resources/Contact/mail.png",
                    Alerter =
                        "pack://application:,,,/" + style.AssemblyName + ";component/Resources/Contact/alerter.png",
                    Add = "pack://application:,,,/" + style.AssemblyName + ";component/Resources/General/add.png",
                    Delete = "pack://application:,,,/" + style.AssemblyName + ";component/Resources/General/delete.png",
                    Edit = "pack://application:,,,/" + style.AssemblyName + ";component/Resources/General/edit.png",
                    EditLight =
                        "pack://application:,,,/" + style.AssemblyName + ";component/Resources/General/edit_light.png",
                    Refresh =
                        "pack://application:,,,/" + style.AssemblyName + ";component/Resources/General/refresh.png",
                    Information =
                        "pack://application:,,,/" + style.AssemblyName +
                        ";component/Resources/General/information.png",
                    Tws256 = "pack://application:,,,/" + style.AssemblyName + ";component/Resources/tws256.png",
                    Preference =
                        "pack://application:,,,/" + style.AssemblyName + ";component/Resources/iconPreferences.png"
                };
                // The values are plain strings, so whatever consumes them must turn each one into
                // an image source. DynamicResource references to "Images" pick up the object
                // created by a new activation. StaticResource references that were already
                // resolved keep the old object.
                Application.Current.Resources.Add("Images", resourceImages);

                // The style has no BasedOn, so it sets only the scaling mode and inherits nothing
                // from any other Image style.
                var styleImages = new Style(typeof(Image));
                // HighQuality scaling smooths icons drawn at a size other than their native one,
                // for example tws256.png shown as a small icon.
                styleImages.Setters.Add(new Setter(RenderOptions.BitmapScalingModeProperty, BitmapScalingMode.HighQuality));

                // Keying by the type makes the style implicit for every Image that has no Style of
                // its own. Because the application's own entries are searched before merged
                // dictionaries, this entry shadows any Image style keyed the same way in the
                // style's dictionary.
                Application.Current.Resources.Add(typeof(Image), styleImages);

                // Set only after every earlier step has succeeded.
                _styleActivated = style;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }

    /// <summary>
    /// Plain holder for one discovered style. All setters are public and nothing is validated, so
    /// changing AssemblyName after Load changes which assembly ActivateStyle builds URIs for.
    /// </summary>
    public class CustomStyle
    {
        private ResourceDictionary m_ResourceDictionary;
        private string m_Name;
        private string m_AssemblyName;
        private Assembly m_asm;

        public Assembly Asm
        {
            get { return m_asm; }
            set { m_asm = value; }
        }

        /// <summary>
        /// The instance that Load created, reused on every activation of this style.
        /// </summary>
        public ResourceDictionary ResourceDictionary
        {
            get { return m_ResourceDictionary; }
            set { m_ResourceDictionary = value; }
        }

        /// <summary>
        /// The short class name of the style type. Two assemblies with a class of the same name
        /// produce entries with equal Name, and nothing here removes duplicates.
        /// </summary>
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        /// <summary>
        /// Load fills this with the style type's namespace, not with an assembly's name.
        /// ActivateStyle uses it verbatim as the assembly part of the pack URIs.
        /// </summary>
        public string AssemblyName
        {
            get { return m_AssemblyName; }
            set { m_AssemblyName = value; }
        }

        /// <summary>
        /// Arguments are stored as given, nulls included. Load passes the type name and namespace
        /// in that order.
        /// </summary>
        public CustomStyle(string name, string assemblyName, ResourceDictionary dic, Assembly assembly)
        {
            Name = name;
            ResourceDictionary = dic;
            AssemblyName = assemblyName;
            Asm = assembly;
        }
    }

    /// <summary>
    /// Bag of pack URI strings, one per icon, filled by ActivateStyle. Every property stays null
    /// until assigned.
    /// </summary>
    public class ResourceImages
    {
        /// <summary>
        /// Holds the most recently constructed instance. Any new ResourceImages replaces it,
        /// including one never added to the application resources.
        /// </summary>
        private static ResourceImages _instance;

        private string _call;
        private string _search;
        private string _divertCall;
        private string _answerCall;
        private string _alternateCall;
        private string _confCall;
        private string _holdCall;
        private string _retrieveCall;
        private string _transfertCall;
        private string _noTransfertCall;
        private string _bis;
        private string _hangUp;
        private string _assistant;
        private string _gsm;
        private string _home;
        private string _office;
        private string _standard;
        private string _onLine;
        private string _offLine;
        private string _busy;
        private string _offLineMessagerie;
        private string _absent;
        private string _currentDevice;
        private string _disconnect;
        private string _calendarBusy;
        private string _calendarFree;
        private string _calendarOutOfOffice;
        private string _calendarTentative;
        private string _addContact;
        private string _addContactTws;
        private string _contactsListManager;
        private string _publicList;
        private string _noPublicList;
        private string _publicListOwner;
        private string _add;
        private string _delete;
        private string _edit;
        private string _editLight;
        private string _mail;
        private string _preference;
        private string _refresh;
        private string _information;
        private string _alerter;
        private string _tws256;

        /// <summary>
        /// Gives code outside XAML the current URIs without a resource lookup. It is null until the
        /// first ResourceImages is constructed.
        /// </summary>
        public static ResourceImages Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// None of these properties raise change notifications. An activation instead replaces the
        /// whole object, both in the "Images" resource and in Instance.
        /// </summary>
        public string Call
        {
            get { return _call; }
            set { _call = value; }
        }

        public string Search
        {
            get { return _search; }
            set { _search = value; }
        }

        public string DivertCall
        {
            get { return _divertCall; }
            set { _divertCall = value; }
        }

        public string AnswerCall
        {
            get { return _answerCall; }
            set { _answerCall = value; }
        }

        public string AlternateCall
        {
            get { return _alternateCall; }
            set { _alternateCall = value; }
        }

        public string ConfCall
        {
            get { return _confCall; }
            set { _confCall = value; }
        }

        public string HoldCall
        {
            get { return _holdCall; }
            set { _holdCall = value; }
        }

        /// <summary>
        /// ActivateStyle points this at reconnectCall.png, so the file name differs from the
        /// property name.
        /// </summary>
        public string RetrieveCall
        {
            get { return _retrieveCall; }
            set { _retrieveCall = value; }
        }

        public string TransfertCall
        {
            get { return _transfertCall; }
            set { _transfertCall = value; }
        }

        public string NoTransfertCall
        {
            get { return _noTransfertCall; }
            set { _noTransfertCall = value; }
        }

        public string Bis
        {
            get { return _bis; }
            set { _bis = value; }
        }

        public string HangUp
        {
            get { return _hangUp; }
            set { _hangUp = value; }
        }

        public string Assistant
        {
            get { return _assistant; }
            set { _assistant = value; }
        }

        public string Gsm
        {
            get { return _gsm; }
            set { _gsm = value; }
        }

        public string Home
        {
            get { return _home; }
            set { _home = value; }
        }

        public string Office
        {
            get { return _office; }
            set { _office = value; }
        }

        public string Standard
        {
            get { return _standard; }
            set { _standard = value; }
        }

        public string OnLine
        {
            get { return _onLine; }
            set { _onLine = value; }
        }

        public string OffLine
        {
            get { return _offLine; }
            set { _offLine = value; }
        }

        public string Busy
        {
            get { return _busy; }
            set { _busy = value; }
        }

        public string OffLineMessagerie
        {
            get { return _offLineMessagerie; }
            set { _offLineMessagerie = value; }
        }

        public string Absent
        {
            get { return _absent; }
            set { _absent = value; }
        }

        public string CurrentDevice
        {
            get { return _currentDevice; }
            set { _currentDevice = value; }
        }

        /// <summary>
        /// ActivateStyle points this at Status/Tws/logout.png.
        /// </summary>
        public string Disconnect
        {
            get { return _disconnect; }
            set { _disconnect = value; }
        }

        public string CalendarBusy
        {
            get { return _calendarBusy; }
            set { _calendarBusy = value; }
        }

        public string CalendarFree
        {
            get { return _calendarFree; }
            set { _calendarFree = value; }
        }

        public string CalendarOutOfOffice
        {
            get { return _calendarOutOfOffice; }
            set { _calendarOutOfOffice = value; }
        }

        public string CalendarTentative
        {
            get { return _calendarTentative; }
            set { _calendarTentative = value; }
        }

        public string AddContact
        {
            get { return _addContact; }
            set { _addContact = value; }
        }

        public string AddContactTws
        {
            get { return _addContactTws; }
            set { _addContactTws = value; }
        }

        /// <summary>
        /// ActivateStyle points this at contactListManager.png, whose name lacks the "s" of the
        /// property name.
        /// </summary>
        public string ContactsListManager
        {
            get { return _contactsListManager; }
            set { _contactsListManager = value; }
        }

        public string PublicList
        {
            get { return _publicList; }
            set { _publicList = value; }
        }

        public string NoPublicList
        {
            get { return _noPublicList; }
            set { _noPublicList = value; }
        }

        public string PublicListOwner
        {
            get { return _publicListOwner; }
            set { _publicListOwner = value; }
        }

        public string Add
        {
            get { return _add; }
            set { _add = value; }
        }

        public string Delete
        {
            get { return _delete; }
            set { _delete = value; }
        }

        public string Edit
        {
            get { return _edit; }
            set { _edit = value; }
        }

        public string EditLight
        {
            get { return _editLight; }
            set { _editLight = value; }
        }

        public string Mail
        {
            get { return _mail; }
            set { _mail = value; }
        }

        /// <summary>
        /// ActivateStyle points this at iconPreferences.png at the root of the Resources folder.
        /// </summary>
        public string Preference
        {
            get { return _preference; }
            set { _preference = value; }
        }

        public string Refresh
        {
            get { return _refresh; }
            set { _refresh = value; }
        }

        public string Information
        {
            get { return _information; }
            set { _information = value; }
        }

        public string Alerter
        {
            get { return _alerter; }
            set { _alerter = value; }
        }

        /// <summary>
        /// The only icon besides Search and Preference that ActivateStyle takes from the Resources
        /// root rather than from a subfolder.
        /// </summary>
        public string Tws256
        {
            get { return _tws256; }
            set { _tws256 = value; }
        }

        /// <summary>
        /// This runs before the object initializer in ActivateStyle assigns the properties, so
        /// Instance briefly refers to an object whose URIs are all still null.
        /// </summary>
        public ResourceImages()
        {
            _instance = this;
        }

    }
}
