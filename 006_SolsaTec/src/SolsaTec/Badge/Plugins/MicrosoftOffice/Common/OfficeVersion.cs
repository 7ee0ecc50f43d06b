/*
 * Office releases keyed by their internal major version numbers; 13 is absent.
 */
namespace SolsaTec.Badge.Plugins.MicrosoftOffice.Common
{
    public enum OfficeVersion
    {
        Version2007 = 12, Version2010 = 14, Version2013 = 15, Version2016 = 16
    }
}
