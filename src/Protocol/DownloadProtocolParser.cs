/*
 * Reads an absolute URI used as a download protocol: it checks whether its scheme matches, or
 * returns its query parameters.
 */
using System;
using System.Collections.Specialized;
using System.Web;

namespace Downloads.Protocol
{
    public static class DownloadProtocolParser
    {
        public static bool IsProtocolForScheme(string protocol, string scheme)
        {
            if(string.IsNullOrEmpty(protocol))
            {
                return false;
            }

            try
            {
                return string.Equals(new Uri(protocol).Scheme, scheme, StringComparison.OrdinalIgnoreCase);
            }
            catch (UriFormatException)
            {
                //Not the proper format and cannot be the right scheme
                return false;
            }
        }

        public static NameValueCollection Parse(string protocol)
        {
            try
            {
                var uri = new Uri(protocol);
                return HttpUtility.ParseQueryString(uri.Query);
            }
            catch
            {
                // Null, empty or relative input ends up here.
                throw new InvalidProtocolException();
            }
        }
    }
}
