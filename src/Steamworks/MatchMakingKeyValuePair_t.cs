/*
 * Holds one matchmaking key and value, each marshalled to native code as an inline fixed-size
 * character buffer.
 */
using System.Runtime.InteropServices;

namespace Steamworks {
	public struct MatchMakingKeyValuePair_t {
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.k_nMatchMakingKeyValuePairSize)]
		public string m_szKey;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.k_nMatchMakingKeyValuePairSize)]
		public string m_szValue;

		/// <summary>
		/// Private, so code outside the struct sets the public fields directly.
		/// </summary>
		private MatchMakingKeyValuePair_t(string strKey, string strValue) {
			m_szKey = strKey;
			m_szValue = strValue;
		}
	}
}
