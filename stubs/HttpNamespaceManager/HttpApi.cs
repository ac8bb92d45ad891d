// Remplace la bibliothèque HttpNamespaceManager.Lib (classe HttpApi), qu'aucun registre ne sert :
// seuls les membres qu'emploie VitalZenConfigurator, les réservations d'URL passant par l'API HTTP Server de Windows (httpapi.dll).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using HttpNamespaceManager.Lib.AccessControl;

namespace HttpNamespaceManager.Lib
{
    /// <summary>
    /// Lit et écrit les réservations d'URL de http.sys
    /// </summary>
    public class HttpApi
    {
        private const uint HTTP_INITIALIZE_CONFIG = 2;
        private const int HttpServiceConfigUrlAclInfo = 2;
        private const int HttpServiceConfigQueryNext = 1;
        private const uint NO_ERROR = 0;
        private const uint ERROR_FILE_NOT_FOUND = 2;
        private const uint ERROR_INSUFFICIENT_BUFFER = 122;
        private const uint ERROR_NO_MORE_ITEMS = 259;

        [StructLayout(LayoutKind.Sequential)]
        private struct HTTPAPI_VERSION
        {
            public ushort Major;
            public ushort Minor;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct HTTP_SERVICE_CONFIG_URLACL_SET
        {
            public string UrlPrefix;
            public string StringSecurityDescriptor;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct HTTP_SERVICE_CONFIG_URLACL_QUERY
        {
            public int QueryDesc;
            public string UrlPrefix;
            public uint dwToken;
        }

        [DllImport("httpapi.dll")]
        private static extern uint HttpInitialize(HTTPAPI_VERSION version, uint flags, IntPtr reserved);

        [DllImport("httpapi.dll")]
        private static extern uint HttpQueryServiceConfiguration(IntPtr serviceHandle, int configId, ref HTTP_SERVICE_CONFIG_URLACL_QUERY input, int inputLength, IntPtr output, int outputLength, out int returnLength, IntPtr overlapped);

        [DllImport("httpapi.dll")]
        private static extern uint HttpSetServiceConfiguration(IntPtr serviceHandle, int configId, ref HTTP_SERVICE_CONFIG_URLACL_SET config, int configLength, IntPtr overlapped);

        [DllImport("httpapi.dll")]
        private static extern uint HttpDeleteServiceConfiguration(IntPtr serviceHandle, int configId, ref HTTP_SERVICE_CONFIG_URLACL_SET config, int configLength, IntPtr overlapped);

        public HttpApi()
        {
            HTTPAPI_VERSION version = new HTTPAPI_VERSION();
            version.Major = 1;
            Check(HttpInitialize(version, HTTP_INITIALIZE_CONFIG, IntPtr.Zero));
        }

        /// <summary>
        /// Toutes les réservations d'URL de http.sys, par URL
        /// </summary>
        public Dictionary<string, SecurityDescriptor> QueryHttpNamespaceAcls()
        {
            Dictionary<string, SecurityDescriptor> acls = new Dictionary<string, SecurityDescriptor>();
            HTTP_SERVICE_CONFIG_URLACL_QUERY query = new HTTP_SERVICE_CONFIG_URLACL_QUERY();
            query.QueryDesc = HttpServiceConfigQueryNext;
            while (true)
            {
                int length;
                uint error = HttpQueryServiceConfiguration(IntPtr.Zero, HttpServiceConfigUrlAclInfo, ref query, Marshal.SizeOf(query), IntPtr.Zero, 0, out length, IntPtr.Zero);
                if (error == ERROR_NO_MORE_ITEMS)
                {
                    return acls;
                }
                if (error != ERROR_INSUFFICIENT_BUFFER)
                {
                    Check(error);
                }
                IntPtr output = Marshal.AllocHGlobal(length);
                try
                {
                    Check(HttpQueryServiceConfiguration(IntPtr.Zero, HttpServiceConfigUrlAclInfo, ref query, Marshal.SizeOf(query), output, length, out length, IntPtr.Zero));
                    HTTP_SERVICE_CONFIG_URLACL_SET acl = (HTTP_SERVICE_CONFIG_URLACL_SET)Marshal.PtrToStructure(output, typeof(HTTP_SERVICE_CONFIG_URLACL_SET));
                    acls[acl.UrlPrefix] = SecurityDescriptor.FromSddl(acl.StringSecurityDescriptor);
                }
                finally
                {
                    Marshal.FreeHGlobal(output);
                }
                query.dwToken++;
            }
        }

        /// <summary>
        /// Remplace (ou crée) la réservation de l'URL avec ce descripteur
        /// </summary>
        public void SetHttpNamespaceAcl(string url, SecurityDescriptor descriptor)
        {
            HTTP_SERVICE_CONFIG_URLACL_SET acl = new HTTP_SERVICE_CONFIG_URLACL_SET();
            acl.UrlPrefix = url;
            uint error = HttpDeleteServiceConfiguration(IntPtr.Zero, HttpServiceConfigUrlAclInfo, ref acl, Marshal.SizeOf(acl), IntPtr.Zero);
            if (error != ERROR_FILE_NOT_FOUND)
            {
                Check(error);
            }
            acl.StringSecurityDescriptor = descriptor.ToSddl();
            Check(HttpSetServiceConfiguration(IntPtr.Zero, HttpServiceConfigUrlAclInfo, ref acl, Marshal.SizeOf(acl), IntPtr.Zero));
        }

        private static void Check(uint error)
        {
            if (error != NO_ERROR)
            {
                throw new Win32Exception((int)error);
            }
        }
    }
}
