/*
 * Holds the record kept for one script: file name, path and source text, an Enabled flag that
 * starts true, load status with any error message, its ScriptGlobals, and a weak reference to its
 * assembly that does not keep that assembly alive.
 */
using System;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Scripting;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Emit;

namespace vBot.Scripting
{
    public class ScriptInfo
    {
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public string Code { get; set; }
        public bool Enabled { get; set; } = true;
        public ScriptStatus Status { get; set; }
        public string? ErrorMessage { get; set; }
        public ScriptGlobals Globals { get; set; }
        /// <summary>
        /// The script's assembly, loaded from bytes; unloading drops it.
        /// </summary>
        internal WeakReference<Assembly>? LoadContext { get; set; }
    }
}
