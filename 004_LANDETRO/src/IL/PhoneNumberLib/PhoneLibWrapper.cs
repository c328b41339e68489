using System;

namespace IL.PhoneNumberLib
{
    /// <summary>
    /// Resolves a typed phone number by trying several spellings of it in turn; the first one that
    /// parses sets the out values.
    /// </summary>
    internal static class PhoneLibWrapper
    {
        public static void ProcessNumber(string number, out string regionCode, out int areaCode, out int countryCode)
        {
            if (string.IsNullOrWhiteSpace(number))
            {
                throw new ArgumentException("Number is invalid.", "number");
            }
            if (Process(number, out regionCode, out areaCode, out countryCode))
            {
                return;
            }
            string num = "+" + number;
            if (Process(num, out regionCode, out areaCode, out countryCode))
            {
                return;
            }
            // Stays empty when there is no 00 or 011 prefix, which skips the next two attempts.
            string str = string.Empty;
            if (number.StartsWith("00"))
            {
                str = number.Remove(0, 2);
            }
            else if (number.StartsWith("011"))
            {
                str = number.Remove(0, 3);
            }
            if (str.Length > 0)
            {
                if (Process(str, out regionCode, out areaCode, out countryCode))
                {
                    return;
                }
                string num1 = "+" + str;
                if (Process(num1, out regionCode, out areaCode, out countryCode))
                {
                    return;
                }
            }
            // Reached only after every spelling failed to parse.
            throw new ArgumentException("Number is invalid/Failed to parse.", "number");
        }

        private static bool Process(string number, out string regionCode, out int areaCode, out int countryCode)
        {
            bool flag;
            try
            {
                IPhoneNumber phoneNumberObj = null;
                NativeMethods.CreatePhoneNumber(out phoneNumberObj);
                // "ZZ" means no default region, so only numbers written with a country code can
                // parse.
                phoneNumberObj.Init(number.Trim(), "ZZ");
                regionCode = phoneNumberObj.RegionCode;
                areaCode = phoneNumberObj.AreaCode;
                countryCode = phoneNumberObj.CountryCode;
            }
            catch (DllNotFoundException)
            {
                throw;
            }
            catch (Exception)
            {
                // The out values are reset so a failed attempt leaves no partial result behind.
                regionCode = "";
                areaCode = 0;
                countryCode = 0;
                flag = false;
                return flag;
            }
            flag = true;
            return flag;
        }
    }
}
