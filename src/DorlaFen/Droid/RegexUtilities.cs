using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace DorlaFen.Droid
{
    public static class RegexUtilities
    {
        /// <summary>
        /// The domain is first converted to its ASCII (IDN) form, then the whole address is matched;
        /// a match that runs too long counts as invalid.
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return false;
            try
            {
                email = Regex.Replace(email, @"(@)(.+)$", match => match.Groups[1].Value + new IdnMapping().GetAscii(match.Groups[2].Value), RegexOptions.None, TimeSpan.FromMilliseconds(200));
                return Regex.IsMatch(email,
                    @"^[^@\s]+@(([0-9a-z]((\.(?!\.))|[-0-9a-z])*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9])$",
                    RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
