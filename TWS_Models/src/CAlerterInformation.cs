using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using DorsaLix;
using TWS_Logger;
using TWS_Constants;
namespace TWS_Models
{
    /// <summary>
    /// Informations d'une alerte : template XML, mode, Url et taille de la fenetre.
    /// 
    /// Le template est filtré avant affichage :
    ///     - par l'attribut "direction" ("in","out","both") en fonction du sens de l'appel
    ///     - par l'attribut "directory" en fonction des annuaires du contact
    ///       (la valeur "none" conserve l'élément lorsque le contact n'appartient à aucun annuaire)
    /// </summary>
    public class CAlerterInformation
    {
        /// <summary>
        /// Déclarations des structures et variables locales
        /// </summary>
        #region private void f_DeclareFields()
        private string _alerterTemplate;
        private string _alerterMode;
        private string _alerterUrl;
        private double _width;
        private double _height;
        #endregion
        /// <summary>
        /// Accesseurs de propriétés
        /// </summary>
        #region public ... f_Get...
        #region public ... AlerterTemplate
        public string AlerterTemplate
        {
            get { return _alerterTemplate; }
            set { _alerterTemplate = value; }
        }
        #endregion
        #region public ... AlerterMode
        public string AlerterMode
        {
            get { return _alerterMode; }
            set { _alerterMode = value; }
        }
        #endregion
        #region public ... AlerterUrl
        /// <summary>
        /// Retourner l'Url du service Alert
        /// </summary>
        public string AlerterUrl
        {
            get
            {
                return _alerterUrl;
            }
            set
            {
                _alerterUrl = value;
            }
        }
        #endregion
        #region public ... Width
        /// <summary>
        /// Taille de la fenetre s'afficher à l'écran
        /// </summary>
        public double Width
        {
            get
            {
                return _width;
            }
            set
            {
                _width = value;
            }
        }
        #endregion
        #region public ... Height
        /// <summary>
        /// Taille de la fenetre s'afficher à l'écran
        /// </summary>
        public double Height
        {
            get
            {
                return _height;
            }
            set
            {
                _height = value;
            }
        }
        #endregion
        #endregion
        /// <summary>
        /// Désérialisation du template en fonction des données passées en paramètres
        /// </summary>
        #region public string GetAlerterContent(CContact person, ICallBinding callBinding)
        public string GetAlerterContent(CContact person, ICallBinding callBinding)
        {
            // With no contact and no call there is nothing to filter on, so an empty string is
            // returned rather than the raw template.
            if (string.IsNullOrEmpty(_alerterTemplate) || (person == null && callBinding == null))
                return string.Empty;

            try
            {
                XDocument doc = XDocument.Parse(_alerterTemplate);
                
                if(callBinding != null)
                {
                    // An incoming call drops "out" sections and an outgoing call drops "in"
                    // sections; "both" and untagged elements stay. Any other direction value
                    // removes nothing.
                    if (callBinding.m_connectionDirection == EConnectionDirection.ConnectionDirectionIncoming)
                        doc.Descendants().Where(e => (string)e.Attribute("direction") == "out").Remove();
                    else if (callBinding.m_connectionDirection == EConnectionDirection.ConnectionDirectionOutgoing)
                        doc.Descendants().Where(e => (string)e.Attribute("direction") == "in").Remove();
                }
                else
                {
                    // Remove out direction sections
                    doc.Descendants().Where(e => (string)e.Attribute("direction") == "out").Remove();
                    // Remove in direction sections
                    doc.Descendants().Where(e => (string)e.Attribute("direction") == "in").Remove();
                    // Remove both direction sections
                    doc.Descendants().Where(e => (string)e.Attribute("direction") == "both").Remove();
                }
                
                if (person != null)
                {
                    // Alertes apparaîssent uniquement si l'initiateur de l'interaction fais parti d'un groupe
                    // Les alertes par défaut apparaîtrons toujours
                    XElement[] elements = doc.Descendants().Where(e => ((string)e.Attribute("directory") != null)).ToArray();
                    
                    foreach (XElement common in elements)
                    {
                        // Values are comma-separated and compared in lower case, so "Sales, VIP"
                        // gives "sales" and "vip".
                        string[] commonsValues = common.Attribute("directory").Value.Split(',').Select(s => s.Trim().ToLower()).ToArray();
                        string[] directoriesNames = new string[0];
                        if (person.MergedInfos != null)
                        {
                            directoriesNames = person.MergedInfos.DirectoriesNames.Select(d => d.ToLower()).ToArray();
                        }

                        // Matching is by substring: "sale" keeps an element for a contact in
                        // directory "sales". An element stays as soon as any of its values matches
                        // any directory.
                        if (!commonsValues.Any(cd => directoriesNames.Any(d => d.Contains(cd))))
                        {
                            // "none" keeps the element only when the contact belongs to no
                            // directory at all, including when MergedInfos is null.
                            if (!(commonsValues.Contains("none") && directoriesNames.Length == 0))
                                common.Remove();
                        }
                    }
                }
                // Elements with a "directory" attribute nested inside one already removed are
                // still checked, but removing them again has no visible effect.
                return doc.ToString();
            }
            catch (Exception exc)
            {
                CLogger.Error(exc);
                // Any parse or filtering failure is logged and returns this marker text instead of
                // throwing, so callers must check for it.
                return "[ERROR]";
            }
        }
        #endregion
    }
}
