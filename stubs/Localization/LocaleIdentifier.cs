// Stand-in for UnityEngine.Localization.LocaleIdentifier: a plain stand-in, not Unity's code.
using System;
using System.Globalization;

namespace UnityEngine.Localization
{
    [Serializable]
    public struct LocaleIdentifier
    {
        [SerializeField] private string m_Code;

        public LocaleIdentifier(string code)
        {
            m_Code = code;
        }

        public string Code => m_Code;

        public CultureInfo CultureInfo
        {
            get
            {
                try
                {
                    return string.IsNullOrEmpty(m_Code) ? null : CultureInfo.GetCultureInfo(m_Code, true);
                }
                catch (CultureNotFoundException)
                {
                    return null;
                }
            }
        }

        public static implicit operator LocaleIdentifier(string code) => new LocaleIdentifier(code);

        public override string ToString() => $"{CultureInfo?.EnglishName ?? "Custom"}({m_Code})";
    }
}
