using System;

namespace IL.PhoneNumberLib
{
    internal static class PhoneLibWrapper
    {
        /// <summary>
        /// Tries the number as given, then with "+" in front, then with a leading "00" or "011"
        /// removed, both bare and with "+"; throws if none of these parse.
        /// </summary>
        public static void ProcessNumber(string number, out string regionCode, out int areaCode, out int countryCode)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentException("Number is invalid.", "number");

            if (Process(number, out regionCode, out areaCode, out countryCode))
                return;

            string toTest = "+" + number;
            if (Process(toTest, out regionCode, out areaCode, out countryCode))
                return;

            string newNumber = string.Empty;
            if (number.StartsWith("00"))
                newNumber = number.Remove(0, 2);
            else if (number.StartsWith("011"))
                newNumber = number.Remove(0, 3);
            // Only a number with one of those prefixes gets the last two tries.
            if (newNumber.Length > 0)
            {
                if (Process(newNumber, out regionCode, out areaCode, out countryCode))
                    return;
                toTest = "+" + newNumber;
                if (Process(toTest, out regionCode, out areaCode, out countryCode))
                    return;
            }

            throw new ArgumentException("Number is invalid/Failed to parse.", "number");
        }


        /// <summary>
        /// Returns false with empty outputs on any parse error; a missing native library is
        /// rethrown, because every later try would fail the same way.
        /// </summary>
        static bool Process(string number, out string regionCode, out int areaCode, out int countryCode)
        {
            try
            {
                IPhoneNumber phone;
                NativeMethods.CreatePhoneNumber(out phone);
                // Uses "ZZ" as the default region, so a number with no country code is expected to
                // fail here.
                phone.Init(number.Trim(), "ZZ");

                regionCode = phone.RegionCode;
                areaCode = phone.AreaCode;
                countryCode = phone.CountryCode;
            }
            catch (DllNotFoundException)
            {
                throw;
            }
            catch(Exception)
            {
                regionCode = "";
                areaCode = 0;
                countryCode = 0;
                return false;
            }

            return true;
        }
    }
}
