/*
 * Holds the UI language choice: a fixed list of French and English cultures, and the one that
 * matches the signed-in user's profile. The constructor fills the list and then picks the match,
 * so building an instance may trigger a profile fetch through CDataUtils.UserProfile.
 */
using System.Collections.Generic;
using System.Linq;
using DorsaLix;

namespace TWS_Models
{
    public class CCultureParameter
    {
        private Culture _culture;
        private List<Culture> _allCultures;

        public CCultureParameter()
        {
            AllCultures.Add(new Culture("Français", "fr-FR"));
            AllCultures.Add(new Culture("English", "en-US"));
            // Culture stays null when the profile's culture id is neither "fr-FR" nor "en-US".
            _culture = AllCultures.FirstOrDefault(u => u.CultureId == CDataUtils.UserProfile.User.UserInfos.Culture);
        }

        public Culture Culture
        {
            get { return _culture; }
            set { _culture = value; }
        }

        public List<Culture> AllCultures
        {
            get
            {
                // Created on first read, and again after null has been assigned.
                if (_allCultures == null)
                {
                    _allCultures = new List<Culture>();
                }
                return _allCultures;
            }
            set { _allCultures = value; }
        }
    }

    public class Culture
    {
        private string _cultureName;
        private string _cultureId;

        public Culture(string name, string id)
        {
            CultureName = name;
            CultureId = id;
        }

        public string CultureName
        {
            get { return _cultureName; }
            set { _cultureName = value; }
        }

        public string CultureId
        {
            get { return _cultureId; }
            set { _cultureId = value; }
        }

    }
}
