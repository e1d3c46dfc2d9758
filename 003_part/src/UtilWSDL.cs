/*
 * Builds a service name from a WSDL path or URL: the file name without extension, hyphens changed
 * to underscores, cut at the first '.' or '?'.
 */
using System;
using System.IO;

namespace DotNetParser
{
    public class UtilWSDL
    {
        public static string GetWSDLName(string wsdl)
        {
            string name = Path.GetFileNameWithoutExtension(wsdl).Replace('-', '_');
            // For svc-a.v1.wsdl the name is svc_a.v1, which is cut to svc_a.
            int index = name.IndexOfAny(new char[] { '.', '?' });
            if (index >= 0)
            {
                return name.Substring(0, index);
            }
            return name;
        }
    }
}
