// Stand-in for the native PhoneNumberLib.dll (outside code): the libphonenumber package does its parsing.
using IL.PhoneNumberLib;
using PhoneNumbers;

namespace PhoneNumberLib.StandIn
{
    /// <summary>
    /// IPhoneNumber on libphonenumber: Init parses the number (throws when it does not parse),
    /// then the codes of the parsed number are read from the properties.
    /// </summary>
    public sealed class LibPhoneNumber : IPhoneNumber
    {
        private static readonly PhoneNumberUtil Util = PhoneNumberUtil.GetInstance();
        private PhoneNumber _number;

        public void Init(string number, string defaultRegion)
        {
            _number = Util.Parse(number, defaultRegion);
        }

        public int AreaCode
        {
            get
            {
                int length = Util.GetLengthOfGeographicalAreaCode(_number);
                string national = Util.GetNationalSignificantNumber(_number);
                return length > 0 ? int.Parse(national.Substring(0, length)) : 0;
            }
        }

        public int CountryCode
        {
            get { return _number.CountryCode; }
        }

        public string RegionCode
        {
            get { return Util.GetRegionCodeForNumber(_number); }
        }
    }
}
