using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace SyvoNor.Utils
{
    /// <summary>
    /// String helpers: UTF-8 and Base64 conversions, hashes, account display names, phone and
    /// e-mail checks, and the country calling codes offered by the phone dialogs.
    /// </summary>
    public static class StringUtils
    {
        public const string CHINA_COUNTRY_CODE = "86";

        private static readonly Encoding UTF8 = new UTF8Encoding(false);

        private static readonly Regex EmailRegex =
            new Regex(@"^[A-Za-z0-9._%+\-]+@[A-Za-z0-9.\-]+\.[A-Za-z]{2,}$", RegexOptions.Compiled);

        /// <summary>
        /// One entry of an address list: "Display Name &lt;user@host&gt;" (group 1 the name or the
        /// bare address, group 2 the address in angle brackets when present).
        /// </summary>
        public static readonly Regex EmailListRegex =
            new Regex(@"^\s*""?([^""<>]*?)""?\s*(?:<\s*([^<>\s]+@[^<>\s]+)\s*>)?\s*$", RegexOptions.Compiled);

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "StrCmpLogicalW")]
        private static extern int NativeStrCmpLogicalW(string psz1, string psz2);

        /// <summary>
        /// Explorer's sort order: case-insensitive, runs of digits compared as numbers ("a2" before
        /// "a10"). shlwapi on Windows, the same rule in managed code elsewhere.
        /// </summary>
        public static int StrCmpLogicalW(string psz1, string psz2)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return NativeStrCmpLogicalW(psz1, psz2);
            }
            string a = psz1 ?? string.Empty;
            string b = psz2 ?? string.Empty;
            int i = 0, j = 0;
            while (i < a.Length && j < b.Length)
            {
                if (char.IsDigit(a[i]) && char.IsDigit(b[j]))
                {
                    int si = i, sj = j;
                    while (i < a.Length && char.IsDigit(a[i])) i++;
                    while (j < b.Length && char.IsDigit(b[j])) j++;
                    string na = a.Substring(si, i - si).TrimStart('0');
                    string nb = b.Substring(sj, j - sj).TrimStart('0');
                    int cmp = na.Length != nb.Length ? na.Length.CompareTo(nb.Length) : string.CompareOrdinal(na, nb);
                    if (cmp != 0)
                    {
                        return Math.Sign(cmp);
                    }
                }
                else
                {
                    int cmp = string.Compare(a[i].ToString(), b[j].ToString(), StringComparison.CurrentCultureIgnoreCase);
                    if (cmp != 0)
                    {
                        return Math.Sign(cmp);
                    }
                    i++;
                    j++;
                }
            }
            return Math.Sign((a.Length - i).CompareTo(b.Length - j));
        }

        /// <summary>
        /// Null stays null (017 RenleniaRequest leaves a null initiator out of the JSON this way).
        /// </summary>
        public static byte[] StringToUTF8Bytes(string str)
        {
            return str == null ? null : UTF8.GetBytes(str);
        }

        public static string UTF8BytesToString(byte[] bytes)
        {
            return UTF8.GetString(bytes);
        }

        public static string UTF8BytesToString(byte[] bytes, int offset, int count)
        {
            return UTF8.GetString(bytes, offset, count);
        }

        public static string BytesToBase64String(byte[] bytes)
        {
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Base64 with '-' and '_' in place of '+' and '/', without padding.
        /// </summary>
        public static string BytesToURLSafeBase64String(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        public static string EncodeToBase64String(string str)
        {
            return Convert.ToBase64String(StringToUTF8Bytes(str));
        }

        public static string DecodeBase64ToString(string base64)
        {
            return UTF8BytesToString(Convert.FromBase64String(base64));
        }

        /// <summary>
        /// True when every character is basic ASCII (0..127), the range SQLite's NOCASE folds; an
        /// empty string counts as ASCII.
        /// </summary>
        public static bool IsAllBasicAsciiCharacter(this string str)
        {
            return str.All(c => c <= 127);
        }

        public static bool IsNullOrWhiteSpace(string str)
        {
            return string.IsNullOrWhiteSpace(str);
        }

        /// <summary>
        /// The nick name when there is one, else the account name.
        /// </summary>
        public static string GetFriendlyAccoutName(string account, string nickName)
        {
            return string.IsNullOrEmpty(nickName) ? account : nickName;
        }

        /// <summary>
        /// "nick (account)" when a nick name differs from the account, else the account.
        /// </summary>
        public static string GetFriendlyAccout(string account, string nickName)
        {
            if (string.IsNullOrEmpty(nickName) || string.Equals(nickName, account, StringComparison.OrdinalIgnoreCase))
            {
                return account;
            }
            return nickName + " (" + account + ")";
        }

        /// <summary>
        /// Cuts a string longer than maxLength in its middle, keeping both ends around "...".
        /// </summary>
        public static string ShortenString(string str, int maxLength)
        {
            const string ellipsis = "...";
            if (str == null || str.Length <= maxLength)
            {
                return str;
            }
            if (maxLength <= ellipsis.Length)
            {
                return str.Substring(0, Math.Max(0, maxLength));
            }
            int keep = maxLength - ellipsis.Length;
            int head = (keep + 1) / 2;
            int tail = keep - head;
            return str.Substring(0, head) + ellipsis + str.Substring(str.Length - tail);
        }

        public static bool IsEmailAddr(string str)
        {
            return !string.IsNullOrEmpty(str) && EmailRegex.IsMatch(str.Trim());
        }

        public static string ExtractDigitsFromString(string str)
        {
            return str == null ? string.Empty : new string(str.Where(char.IsDigit).ToArray());
        }

        /// <summary>
        /// A mainland mobile number: 11 digits starting with 1.
        /// </summary>
        public static bool IsChineseCellPhoneNumValid(string str)
        {
            return str != null && Regex.IsMatch(str.Trim(), @"^1\d{10}$");
        }

        /// <summary>
        /// Country code followed by the subscriber number, 7 to 15 digits in all (E.164).
        /// </summary>
        public static bool IsInternationalPhoneNumValid(string str)
        {
            return str != null && Regex.IsMatch(str.Trim(), @"^\+?\d{7,15}$");
        }

        /// <summary>
        /// A verification code: 4 to 8 digits.
        /// </summary>
        public static bool IsPasscodeValid(string str)
        {
            return str != null && Regex.IsMatch(str.Trim(), @"^\d{4,8}$");
        }

        /// <summary>
        /// Whether a text after the last dot looks like a file extension: 1 to 8 letters or digits,
        /// not only digits.
        /// </summary>
        public static bool PossibleFileExtension(string extension)
        {
            if (string.IsNullOrEmpty(extension))
            {
                return false;
            }
            string ext = extension.TrimStart('.');
            return ext.Length > 0 && ext.Length <= 8 && ext.All(char.IsLetterOrDigit) && !ext.All(char.IsDigit);
        }

        public static int CountMatches(string str, string sub)
        {
            if (string.IsNullOrEmpty(str) || string.IsNullOrEmpty(sub))
            {
                return 0;
            }
            int count = 0;
            for (int index = str.IndexOf(sub, StringComparison.Ordinal); index >= 0; index = str.IndexOf(sub, index + sub.Length, StringComparison.Ordinal))
            {
                count++;
            }
            return count;
        }

        /// <summary>
        /// Lower-case hex MD5 of the UTF-8 bytes.
        /// </summary>
        public static string CalculateMd5Hash(string str)
        {
            using (var md5 = MD5.Create())
            {
                return ToHex(md5.ComputeHash(StringToUTF8Bytes(str)));
            }
        }

        /// <summary>
        /// Lower-case hex HMAC-SHA256 of the data under the key.
        /// </summary>
        public static string ToHMACSHA256(byte[] data, byte[] key)
        {
            using (var hmac = new HMACSHA256(key))
            {
                return ToHex(hmac.ComputeHash(data ?? new byte[0]));
            }
        }

        private static string ToHex(byte[] bytes)
        {
            var builder = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                builder.Append(b.ToString("x2"));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Country (as shown in the phone dialogs' list) to calling code. The dialogs rely on the
        /// order: China is entry 42.
        /// </summary>
        public static readonly Dictionary<string, string> CountryCodeMap = new Dictionary<string, string>
        {
            { "Afghanistan", "93" }, { "Albania", "355" }, { "Algeria", "213" }, { "American Samoa", "1684" },
            { "Andorra", "376" }, { "Angola", "244" }, { "Anguilla", "1264" }, { "Antigua and Barbuda", "1268" },
            { "Argentina", "54" }, { "Armenia", "374" }, { "Aruba", "297" }, { "Australia", "61" },
            { "Austria", "43" }, { "Azerbaijan", "994" }, { "Bahamas", "1242" }, { "Bahrain", "973" },
            { "Bangladesh", "880" }, { "Barbados", "1246" }, { "Belarus", "375" }, { "Belgium", "32" },
            { "Belize", "501" }, { "Benin", "229" }, { "Bermuda", "1441" }, { "Bhutan", "975" },
            { "Bolivia", "591" }, { "Bosnia and Herzegovina", "387" }, { "Botswana", "267" }, { "Brazil", "55" },
            { "British Virgin Islands", "1284" }, { "Brunei", "673" }, { "Bulgaria", "359" }, { "Burkina Faso", "226" },
            { "Burundi", "257" }, { "Cambodia", "855" }, { "Cameroon", "237" }, { "Canada", "1" },
            { "Cape Verde", "238" }, { "Cayman Islands", "1345" }, { "Central African Republic", "236" }, { "Chad", "235" },
            { "Chile", "56" }, { "Christmas Island", "61" }, { "China", CHINA_COUNTRY_CODE }, { "Colombia", "57" },
            { "Comoros", "269" }, { "Congo", "242" }, { "Cook Islands", "682" }, { "Costa Rica", "506" },
            { "Croatia", "385" }, { "Cuba", "53" }, { "Cyprus", "357" }, { "Czech Republic", "420" },
            { "Denmark", "45" }, { "Djibouti", "253" }, { "Dominica", "1767" }, { "Dominican Republic", "1809" },
            { "Ecuador", "593" }, { "Egypt", "20" }, { "El Salvador", "503" }, { "Equatorial Guinea", "240" },
            { "Eritrea", "291" }, { "Estonia", "372" }, { "Ethiopia", "251" }, { "Fiji", "679" },
            { "Finland", "358" }, { "France", "33" }, { "French Guiana", "594" }, { "French Polynesia", "689" },
            { "Gabon", "241" }, { "Gambia", "220" }, { "Georgia", "995" }, { "Germany", "49" },
            { "Ghana", "233" }, { "Gibraltar", "350" }, { "Greece", "30" }, { "Greenland", "299" },
            { "Grenada", "1473" }, { "Guadeloupe", "590" }, { "Guam", "1671" }, { "Guatemala", "502" },
            { "Guinea", "224" }, { "Guinea-Bissau", "245" }, { "Guyana", "592" }, { "Haiti", "509" },
            { "Honduras", "504" }, { "Hong Kong", "852" }, { "Hungary", "36" }, { "Iceland", "354" },
            { "India", "91" }, { "Indonesia", "62" }, { "Iran", "98" }, { "Iraq", "964" },
            { "Ireland", "353" }, { "Israel", "972" }, { "Italy", "39" }, { "Jamaica", "1876" },
            { "Japan", "81" }, { "Jordan", "962" }, { "Kazakhstan", "7" }, { "Kenya", "254" },
            { "Kiribati", "686" }, { "Kuwait", "965" }, { "Kyrgyzstan", "996" }, { "Laos", "856" },
            { "Latvia", "371" }, { "Lebanon", "961" }, { "Lesotho", "266" }, { "Liberia", "231" },
            { "Libya", "218" }, { "Liechtenstein", "423" }, { "Lithuania", "370" }, { "Luxembourg", "352" },
            { "Macau", "853" }, { "Macedonia", "389" }, { "Madagascar", "261" }, { "Malawi", "265" },
            { "Malaysia", "60" }, { "Maldives", "960" }, { "Mali", "223" }, { "Malta", "356" },
            { "Martinique", "596" }, { "Mauritania", "222" }, { "Mauritius", "230" }, { "Mexico", "52" },
            { "Moldova", "373" }, { "Monaco", "377" }, { "Mongolia", "976" }, { "Montenegro", "382" },
            { "Morocco", "212" }, { "Mozambique", "258" }, { "Myanmar", "95" }, { "Namibia", "264" },
            { "Nepal", "977" }, { "Netherlands", "31" }, { "New Caledonia", "687" }, { "New Zealand", "64" },
            { "Nicaragua", "505" }, { "Niger", "227" }, { "Nigeria", "234" }, { "Norway", "47" },
            { "Oman", "968" }, { "Pakistan", "92" }, { "Palau", "680" }, { "Palestine", "970" },
            { "Panama", "507" }, { "Papua New Guinea", "675" }, { "Paraguay", "595" }, { "Peru", "51" },
            { "Philippines", "63" }, { "Poland", "48" }, { "Portugal", "351" }, { "Puerto Rico", "1787" },
            { "Qatar", "974" }, { "Reunion", "262" }, { "Romania", "40" }, { "Russia", "7" },
            { "Rwanda", "250" }, { "Saint Kitts and Nevis", "1869" }, { "Saint Lucia", "1758" }, { "Samoa", "685" },
            { "San Marino", "378" }, { "Saudi Arabia", "966" }, { "Senegal", "221" }, { "Serbia", "381" },
            { "Seychelles", "248" }, { "Sierra Leone", "232" }, { "Singapore", "65" }, { "Slovakia", "421" },
            { "Slovenia", "386" }, { "Solomon Islands", "677" }, { "Somalia", "252" }, { "South Africa", "27" },
            { "South Korea", "82" }, { "Spain", "34" }, { "Sri Lanka", "94" }, { "Sudan", "249" },
            { "Suriname", "597" }, { "Swaziland", "268" }, { "Sweden", "46" }, { "Switzerland", "41" },
            { "Syria", "963" }, { "Taiwan", "886" }, { "Tajikistan", "992" }, { "Tanzania", "255" },
            { "Thailand", "66" }, { "Togo", "228" }, { "Tonga", "676" }, { "Trinidad and Tobago", "1868" },
            { "Tunisia", "216" }, { "Turkey", "90" }, { "Turkmenistan", "993" }, { "Uganda", "256" },
            { "Ukraine", "380" }, { "United Arab Emirates", "971" }, { "United Kingdom", "44" }, { "United States", "1" },
            { "Uruguay", "598" }, { "Uzbekistan", "998" }, { "Vanuatu", "678" }, { "Venezuela", "58" },
            { "Vietnam", "84" }, { "Yemen", "967" }, { "Zambia", "260" }, { "Zimbabwe", "263" }
        };
    }
}
