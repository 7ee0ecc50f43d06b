/*
 * Serializes a JSON list with one tree per sandbox context. Each tree is rooted at a JSandbox
 * built from the context's root path and identifiers. A flat list of objects under that root is
 * fetched, and each object is linked to a parent directory found by cutting its namespace path at
 * the last '/'. Directories are recorded in a per-sandbox dictionary keyed by path as they are
 * met, so a child joins the tree only if its parent directory appeared earlier in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolsaTec.Context;
using SolsaTec.Common;
using SolsaTec.DAO;
using SyvoNor.Utils;
using Pri.LongPath;

namespace SolsaTec.Visualization
{
    public class VisualizationHelper
    {
        /// <summary>
        /// Get the nkm file content.
        /// </summary>
        public static string GetNkmFileContent(IEnumerable<NSSandboxContext> contexts)
        {
            return JsonUtils.SerializeObject(contexts.Select(context =>
            {
                // Holds only the directories seen so far in this sandbox, keyed by namespace path.
                var dict = new Dictionary<string, JFSObject>();

                var sbPath = RenleniaPath.GetRoot(context.Name);
                var sbNSPath = sbPath.ToRenleniaPath();
                var jSandbox = new JSandbox
                {
                    NsPath = sbNSPath,
                    Name = Path.GetFileName(sbPath.ToAbsolutePath()),
                    Sid = context.Name.ID.ToString(),
                    Magic = context.Name.Magic.ToString()
                };

                var renleniaObjects = RenleniaObjectDAO.GetMiniSubRenleniaObjects(sbPath);

                foreach (var obj in renleniaObjects)
                {
                    if (obj.IsDir)
                    {
                        var jDir = new JDir
                        {
                            NsPath = obj.NsPath,
                            Name = obj.FileName
                        };

                        // A null parent means the path has no '/' after its first character, so
                        // the directory hangs directly off the sandbox root.
                        var parent = GetParentDir(obj.NsPath, dict);
                        if (null != parent)
                        {
                            jDir.Parent = parent;
                            parent.Children.Add(jDir);
                        }
                        else
                        {
                            jDir.Parent = jSandbox;
                            jSandbox.Children.Add(jDir);
                        }

                        // If the same path appears twice, the first JDir stays in the dictionary,
                        // though both are added to their parent's children.
                        if (!dict.ContainsKey(obj.NsPath))
                        {
                            dict.Add(obj.NsPath, jDir);
                        }
                    }
                    else
                    {
                        var jFile = new JFile
                        {
                            NsPath = obj.NsPath,
                            Name = obj.FileName,
                            Size = obj.Size,
                            LastModifyTime = DateTimeUtils.UtcTicksToUnixEpochSeconds(obj.Mtime).ToString()
                        };
                        var parent = GetParentDir(obj.NsPath, dict);
                        if (null != parent)
                        {
                            jFile.Parent = parent;
                            parent.Children.Add(jFile);
                        }
                        else
                        {
                            jFile.Parent = jSandbox;
                            jSandbox.Children.Add(jFile);
                        }
                    }
                }
                return jSandbox;
            }).ToList());
        }

        /// <summary>
        /// Example: "/a/b" gives index 2 and looks up "/a"; "/a" gives index 0 and returns null. If
        /// the parent path is not yet in the dictionary, a new JDir is returned that is neither
        /// stored in the dictionary nor linked under the sandbox.
        /// </summary>
        private static JDir GetParentDir(string nsPath, Dictionary<string, JFSObject> dict)
        {
            JDir parent = null;
            var index = nsPath.LastIndexOf('/');
            if (index > 0)
            {
                var parentPath = nsPath.Substring(0, index);
                var name = nsPath.Substring(index + 1);

                if (dict.ContainsKey(parentPath))
                {
                    parent = dict[parentPath] as JDir;
                }
                else
                {
                    parent = new JDir
                    {
                        Name = name,
                    };
                }
            }
            return parent;
        }
    }

    /// <summary>
    /// Only the name and type are serialized. NsPath is bookkeeping, and Parent is ignored because
    /// a child-to-parent link would make the JSON a reference loop.
    /// </summary>
    public class JFSObject
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "name")]
        public String Name { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "type")]
        public String Type { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public String NsPath { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public JDir Parent { get; set; }
    }
}
