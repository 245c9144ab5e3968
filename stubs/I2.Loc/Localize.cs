// Stand-in for the I2 Localization asset's Localize component: holds the term of its object's text.
using UnityEngine;

namespace I2.Loc
{
	public class Localize : MonoBehaviour
	{
		public string mTerm = "";
		public string Term { get { return mTerm; } set { mTerm = value; } }
	}
}
