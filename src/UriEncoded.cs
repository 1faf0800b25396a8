/*
 * A Uri whose ToString returns AbsoluteUri, the escaped form, not the default.
 */
using System;

namespace GarlaLin
{
    public class UriEncoded : Uri
    {
        public UriEncoded(string uri) : base(uri) { }

        public override string ToString()
        {
            return this.AbsoluteUri;
        }
    }
}
