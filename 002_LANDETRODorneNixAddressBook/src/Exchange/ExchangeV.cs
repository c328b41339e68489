using System.Runtime.InteropServices;

namespace LANDETRO.DorneNix.AddressBook.Exchange
{
        /// <summary>
        /// Members have no explicit values, so numbering follows declaration order from 0.
        /// </summary>
        [ComVisible(false)]
	public enum ExchangeV
	{
		Exchange2007_SP1,
		Exchange2010,
		Exchange2010_SP1,
		Exchange2010_SP2,
		Exchange2013,
		Exchange2013_SP1,
	}
}
