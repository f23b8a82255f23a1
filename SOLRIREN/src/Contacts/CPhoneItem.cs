/*
 * Holds one phone entry of a contact as a plain mutable record: a number, an image string, a
 * default flag, a directory phone type and an editable flag, all set by the constructor and
 * changeable later through properties.
 */
using TWS_Constants;

namespace SOLRIREN.Contacts
{
    public class CPhoneItem
    {
        private bool isEditable;
        private string phoneNumber;
        private string phoneImage;
        private bool isDefaultPhone;
        private EDirectoryPhoneType defaultPhoneType;

        public bool IsEditable
        {
            get { return isEditable; }
            set { isEditable = value; }
        }

        public string PhoneNumber
        {
            get { return phoneNumber; }
            set { phoneNumber = value; }
        }

        public string PhoneImage
        {
            get { return phoneImage; }
            set { phoneImage = value; }
        }

        public bool IsDefaultPhone
        {
            get { return isDefaultPhone; }
            set { isDefaultPhone = value; }
        }

        public EDirectoryPhoneType DefaultPhoneType
        {
            get { return defaultPhoneType; }
            set { defaultPhoneType = value; }
        }

        /// <summary>
        /// Copies each argument unchanged with no checks, so null strings and any enum value are
        /// kept as given; the last two go through setters that only store the value.
        /// </summary>
        public CPhoneItem(string _phoneNumber, string _phoneImage, bool _isDefaultPhone, EDirectoryPhoneType _phoneType , bool _isEditable)
        {
            phoneNumber = _phoneNumber;
            phoneImage = _phoneImage;
            isDefaultPhone = _isDefaultPhone;
            DefaultPhoneType = _phoneType;
            IsEditable = _isEditable;
        }
    }
}
