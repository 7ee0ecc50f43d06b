/*
 * Keeps the mutable state for tracking documents: a set of added document wrappers, a set of
 * removed documents kept as strings, and the current active document as a string. Each property
 * hands out or replaces the stored object itself, so every caller that reads a set works on the
 * same instance.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace App.Wiring
{
    // 类
    internal class DocumentState
    {
        // 字段
        private HashSet<global::SolsaTec.Badge.Plugins.Eo2suite.Eo2suiteDocumentInterop> addedDocuments = new HashSet<global::SolsaTec.Badge.Plugins.Eo2suite.Eo2suiteDocumentInterop>();

        /// <summary>
        /// Removed documents are held as strings rather than wrappers, so entries here keep no
        /// interop object alive.
        /// </summary>
        private HashSet<string> removedDocuments = new HashSet<string>();

        /// <summary>
        /// Starts as an empty string, not null, so reading it before any assignment yields "".
        /// </summary>
        private string currentActiveDocument = string.Empty;
        // 属性

        public HashSet<global::SolsaTec.Badge.Plugins.Eo2suite.Eo2suiteDocumentInterop> AddedDocuments
        {
            get
            {
                // Returns the live set rather than a copy, so a caller's Add or Remove changes
                // this state directly.
                return addedDocuments;
            }
            set
            {
                addedDocuments = value;
            }
        }

        public HashSet<string> RemovedDocuments
        {
            get
            {
                return removedDocuments;
            }
            set
            {
                removedDocuments = value;
            }
        }

        public string CurrentActiveDocument
        {
            get
            {
                return currentActiveDocument;
            }
            set
            {
                currentActiveDocument = value;
            }
        }

        // 构造函数
        public DocumentState()
        {
        }
    }

}
