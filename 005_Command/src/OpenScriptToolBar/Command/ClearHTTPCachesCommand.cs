/*
 * Defines two commands that clear browser data through HTTPCacheUtil.CleanCache.
 * ClearHTTPCachesCommand targets temporary files, and ClearPersistenceCookieCommnad targets
 * cookies. Each reads an optional domainName attribute when loading and passes it to CleanCache.
 * The outcome of CleanCache is not checked, so each result carries only its Source.
 */
using System.Collections.Generic;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    class ClearHTTPCachesCommand : CommandBase
    {
        public const string ActionName = "ClearHTTPCaches";

        private const string _domainNameAttr = "domainName";
        private string _domainName;

        public override string Name
        {
            get { return ActionName; }
        }

        public string DomainName
        {
            get { return _domainName; }
        }

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);
            // Without a domainName attribute, _domainName stays null on a fresh instance, and null
            // is what CleanCache receives.
            if (attributes.ContainsKey(_domainNameAttr))
            {
                _domainName = attributes[_domainNameAttr];
            }
        }

        public override ResultBase Execute()
        {
            ResultBase result = new ResultBase();
            result.Source = this;
            // Cache type TEMPFILE selects temporary internet files. The sibling command below uses
            // COOKIE with the same domain handling.
            HTTPCacheUtil.CleanCache(HTTPCacheUtil.CacheType.TEMPFILE, _domainName);
            return result;
        }
    }

    internal class ClearPersistenceCookieCommnad : CommandBase
    {
        public const string ActionName = "ClearPersistenceCookies";

        private const string _domainNameAttr = "domainName";
        private string _domainName;

        public override string Name
        {
            get { return ActionName; }
        }

        public string DomainName
        {
            get { return _domainName; }
        }

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);
            // Same optional domainName handling as ClearHTTPCachesCommand.
            if (attributes.ContainsKey(_domainNameAttr))
            {
                _domainName = attributes[_domainNameAttr];
            }
        }

        public override ResultBase Execute()
        {
            ResultBase result = new ResultBase();
            result.Source = this;
            HTTPCacheUtil.CleanCache(HTTPCacheUtil.CacheType.COOKIE, _domainName);
            return result;
        }
    }
}
