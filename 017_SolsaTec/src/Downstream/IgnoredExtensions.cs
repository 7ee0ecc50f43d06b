/*
 * Builds, once per process, a fixed set of file extensions and answers whether a given path ends
 * in one of them. The static constructor fills a dictionary that serves only as a set, since every
 * value is null. It mixes single literal entries with five loops, and each loop formats one
 * pattern with the numbers 0 through 98, adding 495 keys in all. Two overloads take the extension
 * from either a RenleniaPath or a raw string, lower-case it and look it up. The class cannot be
 * instantiated.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Downstream
{
    /// <summary>
    /// Holds only static members, so callers use HasKnownExtension on the type directly.
    /// </summary>
    internal class IgnoredExtensions
    {
        /// <summary>
        /// Runs before the first use of the class. Dictionary.Add throws on a repeated key, so any
        /// duplicate among the formatted and literal entries makes the type initializer fail. After
        /// that, every later call into the class throws TypeInitializationException. Keys must also
        /// already be lower case, because lookups lower-case the candidate and the dictionary uses
        /// the default case-sensitive comparer.
        /// </summary>
        static IgnoredExtensions()
        {
            Extensions = new System.Collections.Generic.Dictionary<System.String, System.Object>();
            {
                // The bound 99 gives i = 0 through 98, so this pattern contributes 99 keys. Each
                // formatted result must differ from the others and from every literal entry added
                // elsewhere.
                for (int i = 0; i < 99; i++)
                {
                    Extensions.Add(System.String.Format(StringPool.GetString(160921), i), null);
                }
            }
            // Single literal entries follow, and their values stay null because only key
            // membership is ever tested.
            Extensions.Add(StringPool.GetString(160938), null);
            Extensions.Add(StringPool.GetString(160947), null);
            Extensions.Add(StringPool.GetString(160956), null);
            Extensions.Add(StringPool.GetString(160965), null);
            Extensions.Add(StringPool.GetString(160972), null);
            Extensions.Add(StringPool.GetString(160983), null);
            {
                for (int i = 0; i < 99; i++)
                {
                    Extensions.Add(System.String.Format(StringPool.GetString(160992), i), null);
                }
            }
            Extensions.Add(StringPool.GetString(161009), null);
            Extensions.Add(StringPool.GetString(161018), null);
            Extensions.Add(StringPool.GetString(161027), null);
            Extensions.Add(StringPool.GetString(161034), null);
            Extensions.Add(StringPool.GetString(161043), null);
            Extensions.Add(StringPool.GetString(161052), null);
            Extensions.Add(StringPool.GetString(161061), null);
            Extensions.Add(StringPool.GetString(161070), null);
            Extensions.Add(StringPool.GetString(161079), null);
            Extensions.Add(StringPool.GetString(161088), null);
            Extensions.Add(StringPool.GetString(161097), null);
            Extensions.Add(StringPool.GetString(161106), null);
            Extensions.Add(StringPool.GetString(161115), null);
            {
                for (int i = 0; i < 99; i++)
                {
                    Extensions.Add(System.String.Format(StringPool.GetString(161124), i), null);
                }
            }
            Extensions.Add(StringPool.GetString(161141), null);
            Extensions.Add(StringPool.GetString(161150), null);
            Extensions.Add(StringPool.GetString(161159), null);
            Extensions.Add(StringPool.GetString(161168), null);
            Extensions.Add(StringPool.GetString(161177), null);
            Extensions.Add(StringPool.GetString(161186), null);
            // Some keys come from pool indexes outside the surrounding run, such as this one, but
            // they share the same dictionary and must not repeat a key added elsewhere.
            Extensions.Add(StringPool.GetString(53708), null);
            Extensions.Add(StringPool.GetString(161197), null);
            Extensions.Add(StringPool.GetString(161208), null);
            Extensions.Add(StringPool.GetString(161219), null);
            Extensions.Add(StringPool.GetString(161228), null);
            Extensions.Add(StringPool.GetString(161237), null);
            Extensions.Add(StringPool.GetString(70901), null);
            Extensions.Add(StringPool.GetString(161246), null);
            Extensions.Add(StringPool.GetString(161253), null);
            Extensions.Add(StringPool.GetString(161262), null);
            Extensions.Add(StringPool.GetString(161271), null);
            Extensions.Add(StringPool.GetString(161282), null);
            Extensions.Add(StringPool.GetString(161291), null);
            Extensions.Add(StringPool.GetString(70881), null);
            Extensions.Add(StringPool.GetString(70890), null);
            Extensions.Add(StringPool.GetString(161300), null);
            Extensions.Add(StringPool.GetString(161311), null);
            Extensions.Add(StringPool.GetString(161320), null);
            Extensions.Add(StringPool.GetString(161329), null);
            Extensions.Add(StringPool.GetString(161338), null);
            Extensions.Add(StringPool.GetString(161347), null);
            Extensions.Add(StringPool.GetString(161356), null);
            Extensions.Add(StringPool.GetString(161365), null);
            Extensions.Add(StringPool.GetString(161374), null);
            Extensions.Add(StringPool.GetString(161383), null);
            Extensions.Add(StringPool.GetString(161392), null);
            Extensions.Add(StringPool.GetString(161401), null);
            Extensions.Add(StringPool.GetString(161410), null);
            Extensions.Add(StringPool.GetString(48700), null);
            Extensions.Add(StringPool.GetString(53730), null);
            Extensions.Add(StringPool.GetString(161419), null);
            Extensions.Add(StringPool.GetString(161430), null);
            Extensions.Add(StringPool.GetString(161441), null);
            {
                for (int i = 0; i < 99; i++)
                {
                    Extensions.Add(System.String.Format(StringPool.GetString(161452), i), null);
                }
            }
            Extensions.Add(StringPool.GetString(161469), null);
            Extensions.Add(StringPool.GetString(161478), null);
            Extensions.Add(StringPool.GetString(161487), null);
            Extensions.Add(StringPool.GetString(161496), null);
            Extensions.Add(StringPool.GetString(53719), null);
            {
                for (int i = 0; i < 99; i++)
                {
                    Extensions.Add(System.String.Format(StringPool.GetString(161505), i), null);
                }
            }
            Extensions.Add(StringPool.GetString(161522), null);
            Extensions.Add(StringPool.GetString(161531), null);
        }
        /// <summary>
        /// Lower-cases the extension the RenleniaPath reports before the lookup, so matching
        /// ignores case as long as the stored keys are lower case. An empty extension returns false
        /// without consulting the dictionary, and a null path throws ArgumentNullException.
        /// </summary>
        public static bool HasKnownExtension(SolsaTec.Common.RenleniaPath path)
        {
            if (path == null)
            {
                throw new System.ArgumentNullException(StringPool.GetString(160870));
            }
            System.String extension = path.GetExtension().ToLowerInvariant();
            if (extension.Length == 0)
            {
                return false;
            }
            else
            {
                return Extensions.ContainsKey(extension);
            }
        }
        /// <summary>
        /// Applies the same logic to a plain string, taking the extension from
        /// Pri.LongPath.Path.GetExtension. Both overloads need to keep the same checks so that
        /// either path form gives the same answer.
        /// </summary>
        public static bool HasKnownExtension(System.String path)
        {
            if (path == null)
            {
                throw new System.ArgumentNullException(StringPool.GetString(160870));
            }
            System.String extension = Pri.LongPath.Path.GetExtension(path)
                .ToLowerInvariant();
            if (extension.Length == 0)
            {
                return false;
            }
            else
            {
                return Extensions.ContainsKey(extension);
            }
        }
        /// <summary>
        /// Assigned once in the static constructor and only read afterwards, with all values null.
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<System.String, System.Object> Extensions;
        /// <summary>
        /// Throws if called, including through reflection, so no instance of the class can be
        /// created.
        /// </summary>
        private IgnoredExtensions()
        {
            throw new System.NotSupportedException();
        }
    }
}
