using System;
using System.Xml.Serialization;
using Obnevio.Connector.Utils;
using System.Windows.Input;

namespace Obnevio.Connector.Models
{
    /// <summary>
    /// Represents a Hot Key Combination.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Hotkey", IsNullable = true)]
    public class CALDADORHotkey
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CALDADORHotkey()
        {

        }

        /// <summary>
        /// The key with string
        /// </summary>
        [XmlElement("Key")]
        public string KeyString { get; set; }

        /// <summary>
        /// The modifiers with string
        /// </summary>
        [XmlElement("Modifiers")]
        public string ModifiersString { get; set; }

        /// <summary>
        /// Key object
        /// </summary>
        [XmlIgnore]
        internal Key Key
        {
            // The key is parsed from KeyString once, on first read, and cached. Changing KeyString
            // after that, for example by assigning it directly, does not update Key.
            get
            {
                if (!_keyParsed)
                {
                    // Whatever KeyboardUtil.FromDescription returns for an unknown or null string
                    // is cached as well.
                    _key = KeyboardUtil.FromDescription(KeyString);
                    _keyParsed = true;
                }
                return _key;
            }
            set
            {
                // Setting the key also rewrites KeyString so that the serialized value follows the
                // change. It marks validity for a fresh check.
                _key = value;
                _checkValid = true;
                KeyString = KeyboardUtil.GetDescription(_key);

            }
        }

        /// <summary>
        /// Modifiers
        /// </summary>
        [XmlIgnore]
        internal ModifierKeys Modifiers
        {
            get
            {
                if (!_modifierParsed)
                {
                    // Parsing ignores case, and a missing or unreadable value becomes None. Values
                    // combined with commas, as written by ToString, parse back as a set of flags.
                    if (!Enum.TryParse(ModifiersString, true, out _modifiers))
                        _modifiers = ModifierKeys.None;
                    _modifierParsed = true;
                }
                return _modifiers;
            }
            set
            {
                // _modifierParsed is not set here. If Modifiers is set before it is first read,
                // the next read parses ModifiersString again, and that string has just been
                // written from the same value, so the result is unchanged.
                _modifiers = value;
                _checkValid = true;
                ModifiersString = _modifiers.ToString(); ;
            }
        }


        /// <summary>
        /// Validity is computed lazily and cached, then computed again only after Key or Modifiers
        /// is assigned.
        /// </summary>
        [XmlIgnore]
        internal bool Valid
        {
            get
            {
                if (_checkValid)
                {
                    // Reading Key and Modifiers here also forces both to be parsed from their
                    // strings.
                    _isValid = KeyboardUtil.IsValidHotkey(Key, Modifiers);
                    _checkValid = false;
                }
                return _isValid;
            }
        }

        private Key _key;
        private bool _keyParsed = false;
        private ModifierKeys _modifiers;
        private bool _modifierParsed = false;
        private bool _isValid = false;
        private bool _checkValid = true;
        private string _displayString = "";

        /// <summary>
        /// Indicates if same key mappings
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool SameAs(CALDADORHotkey other)
        {
            if (other == null) return false;
            // This compares the properties, so Key and Modifiers are parsed from their strings if
            // they have not been read yet.
            return (Key == other.Key) && (Modifiers == other.Modifiers);
        }
    }


}
