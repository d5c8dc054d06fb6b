/*
 * Compiles and runs JavaScript with Jint, exposing CLR types, the application object, the run
 * context and logging to the script. CompileCore checks the syntax, gathers assemblies and a map
 * from group names to module names out of the built-in imports and the script options, turns these
 * into setup scripts in importList and memberGroups, and stores the assemblies, groups and type
 * resolver in fields. ExecuteCore then builds engine options from those fields, binds the context
 * values, and runs the setup scripts followed by the script text while the engine is created, so
 * CompileCore must run first. Share copies the compiled state but no engine.
 */
using CybeLor;
using CybeLor.AppSuite.Scripting;
using CybeLor.Collections;
using Jint;
using Jint.Runtime.Interop;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Jint.Runtime;

namespace App.Scripting;

/// <summary>
/// JavaScript script based on Jint.
/// </summary>
class JintScript : ScriptBase
{
    // Static fields.
    static readonly List<Assembly> BuiltinAssemblies;
    /// <summary>
    /// Built-in module names, imported before any from the options; because groups are added with
    /// TryAdd, their keys win over later imports.
    /// </summary>
    static readonly ISet<string> BuiltinImportList;


    // Fields.
    volatile CybeLor.AppSuite.Scripting.Application? application;
    volatile ISet<Assembly>? assemblies;
    /// <summary>
    /// An engine kept for reuse is handed out only once by TakeOrCreateEngine, dropped on Dispose
    /// and never copied by Share.
    /// </summary>
    volatile Engine? engine;
    volatile Dictionary<string, string>? extraTypeMemberGroups;
    readonly string finalScriptText;
    /// <summary>
    /// These scripts are appended by CompileCore through OptionsConfigurer and are run in order in
    /// every newly created engine.
    /// </summary>
    readonly List<string> importList = new();
    readonly List<string> memberGroups = new();
    volatile Options? options;
    volatile TypeResolver? typeResolver;


    // Constructor.
    public JintScript(ScriptManagerImpl scriptManager, string source, bool isTemplate, ScriptOptions scriptOptions) : base(scriptManager, ScriptLanguage.JavaScript, source, isTemplate, scriptOptions)
    {
        this.finalScriptText = "" + source + "";
    }


    // Copy constructor.
    public JintScript(JintScript script) : base(script)
    {
        this.application = script.application;
        this.assemblies = script.assemblies;
        this.options = script.options;
        this.extraTypeMemberGroups = script.extraTypeMemberGroups;
        // The lists are copied, so later additions to one script do not reach the other; the
        // engine field is not copied, so the copy builds its own engine.
        this.importList.AddAll(script.importList);
        this.memberGroups.AddAll(script.memberGroups);
        this.finalScriptText = script.finalScriptText;
        this.typeResolver = script.typeResolver;
    }


    // Static initializer.
    static JintScript()
    {
        BuiltinAssemblies = new();
        var importList = new HashSet<string>();
        importList.Add("");
        importList.Add("");
        importList.Add("");
        importList.Add("");
        importList.Add("");
        importList.Add("");
        BuiltinImportList = importList;
    }


    // Compile script.
    protected override IList<ICompilationResult> CompileCore(CancellationToken cancellationToken)
    {
        // check syntax
        try
        {
            // Syntax is only parsed here; a parse error becomes a single Error result carrying its
            // line and column, and any other preparation failure propagates to the caller.
            Engine.PrepareScript(this.finalScriptText);
        }
        catch (ScriptPreparationException ex) when (ex.InnerException is Acornima.ParseErrorException parseError)
        {
            return [new CompilationResult(CompilationResultType.Error, parseError.Description, parseError.LineNumber, parseError.Column)];
        }

        // collect assemblies and groups of imported types
        var assemblies = new HashSet<Assembly>(BuiltinAssemblies);
        this.Options.ReferencedAssemblies?.Let(assemblies.AddAll);
        var typeGroups = new Dictionary<string, string>();
        // Built-in modules go first, then namespaces from the options, then namespaces of imported
        // types; the first mapping for a key is kept.
        foreach (var name in BuiltinImportList)
            ImportTypeGroupsFromModule(name, typeGroups);
        this.Options.ImportedNamespaces?.Let(it =>
        {
            foreach (var name in it)
                ImportTypeGroupsFromModule(name, typeGroups);
        });
        var configurer = new OptionsConfigurer { owner = this, aliases = new(), aliasValues = new() };
        this.Options.ImportedTypes?.Let(it =>
        {
            foreach (var type in it)
            {
                // The assembly is added even for a type without a namespace, so it is still
                // allowed through AllowClr although it gets no group or alias.
                assemblies.Add(type.Assembly);
                if (string.IsNullOrEmpty(type.Namespace))
                    continue;
                ImportTypeGroupsFromModule(type.Namespace, typeGroups);
                // Aliases are keyed by the simple type name, so of two imported types with the
                // same name only the last one's namespace is kept.
                new AliasRegistrar { type = type, configurer = configurer }.RegisterAlias(type.Namespace);
            }
        });
        // Import scripts are built before the alias scripts, matching the order in which
        // TakeOrCreateEngine runs importList and then memberGroups.
        configurer.AddPreScripts(typeGroups);
        configurer.AddPostScripts(typeGroups);

        // prepare members exposed to script
        this.application = new CybeLor.AppSuite.Scripting.Application(this.Application);
        this.assemblies = assemblies;
        this.extraTypeMemberGroups = typeGroups;
        // The resolver exposes every member, but only under its camel-case name.
        this.typeResolver = new TypeResolver
        {
            MemberFilter = MemberNameCache.Instance.Accept,
            MemberNameCreator = MemberNameCache.Instance.GetNameAliases,
        };
        // An empty list means compilation succeeded.
        return [];
    }


    // Convert from CLR member name to camel-case one.
    static string ConvertToCamelCase(string name)
    {
        // Examples: "Name" becomes "name", "IOStream" becomes "ioStream", "URL" becomes "url",
        // "AB2" becomes "ab2", and "X2Y" becomes "x2Y" because its second character is not
        // upper-case.
        if (String.IsNullOrEmpty(name))
            return name;
        
        // analyze first character
        var sb = new StringBuilder(name);
        sb[0] = char.ToLowerInvariant(sb[0]);
        if (sb.Length <= 1 || !char.IsUpper(sb[1]))
            return sb.ToString(); // single-character name or only first character is upper-case

        // check all uppercase
        for (var i = 1; i < sb.Length; ++i)
        {
            var c = sb[i];
            var isDigit = char.IsDigit(c);
            if (!char.IsUpper(c) && !isDigit)
                break;
            // Within a leading run of capitals, each capital is lowered only once the next
            // character is also a capital, so the last capital before a lower-case letter stays as
            // the start of the next word.
            sb[i - 1] = char.ToLowerInvariant(sb[i - 1]);
            // A digit ends the run once the capital before it has been lowered.
            if (isDigit)
                break;
            // When the whole name is capitals, the last character is lowered as well.
            if (i == sb.Length - 1)
            {
                sb[i] = char.ToLowerInvariant(sb[i]);
                break;
            }
        }

        // complete
        return sb.ToString();
    }


    // Dispose.
    protected override void Dispose(bool disposing)
    {
        // Dropping the kept engine means no engine is handed out after disposal.
        this.engine = null;
        base.Dispose(disposing);
    }


    // Run script.
    protected override object? ExecuteCore(IContext context, CancellationToken cancellationToken)
    {
        // bind the names which C# scripts see, except IsCancellationRequested (a property there) and
        // IsLoggingLevelEnabled (which takes a LogLevel there)
        var configurer = new OptionsConfigurer { owner = this, cancellationToken = cancellationToken };
        // ConfigureOptions reads the assemblies and type resolver stored by CompileCore.
        var options = new Options().Also(configurer.ConfigureOptions).Configure(engine =>
        {
            engine.SetValue("App", this.application);
            engine.SetValue("CancellationToken", cancellationToken);
            engine.SetValue("Context", context);
            // Each logging function takes a single value and passes it to the logger through the
            // "{obj}" template.
            engine.SetValue("LogDebug", new Action<object?>(it => context.Logger.LogDebug("{obj}", it)));
            engine.SetValue("LogError", new Action<object?>(it => context.Logger.LogError("{obj}", it)));
            engine.SetValue("LogInfo", new Action<object?>(it => context.Logger.LogInformation("{obj}", it)));
            engine.SetValue("LogTrace", new Action<object?>(it => context.Logger.LogTrace("{obj}", it)));
            engine.SetValue("LogWarning", new Action<object?>(it => context.Logger.LogWarning("{obj}", it)));
        });

        // run
        if (!this.ScriptManager.BeginScriptContext())
            throw new ScriptException("Failed to begin script context.", -1, -1, null);
        try
        {
            // The engine runs the script text while it is created, so options and engine are taken
            // together.
            this.Lock(() =>
            {
                this.options = options;
                return this.TakeOrCreateEngine();
            });
            return null;
        }
        catch (ExecutionCanceledException)
        {
            // Jint's cancellation is turned into the standard OperationCanceledException with the
            // same token.
            throw new OperationCanceledException(cancellationToken);
        }
        catch (JavaScriptException ex)
        {
            // The error position comes from the start of the JavaScript exception's location.
            throw new ScriptException(ex.Message, ex.Location.Start.Line, ex.Location.Start.Column, ex);
        }
        finally
        {
            this.ScriptManager.EndScriptContext();
        }
    }


    // Get display name.
    protected override string GetDisplayName() => "";
    
    
    // Import type groups from given module.
    static bool ImportTypeGroupsFromModule(string name, IDictionary<string, string> import)
    {
        // parse type
        var typeNames = name.Split('.');
        // typeLevel is the number of dotted segments; typeLevelCount records how many leading
        // segments the chosen prefix rule consumed, either one or two.
        var typeLevel = typeNames.Length;
        var topTypeName = typeNames[0];
        var typeLevelCount = 0;
        string typeName;
        // The first segment selects a prefix rule; only the final branch derives the prefix from
        // the name itself, through ConvertToCamelCase.
        if (topTypeName == "")
        {
            typeName = CybeLor.Global.Run(() =>
            {
                if (typeLevel == 1)
                {
                    typeLevelCount = 1;
                    return "";
                }
                typeLevelCount = 2;
                return "" + typeNames[1];
            });
        }
        else if (topTypeName == "" || topTypeName == "")
        {
            typeName = CybeLor.Global.Run(() =>
            {
                if (typeLevel == 1)
                {
                    typeLevelCount = 1;
                    return "";
                }
                typeLevelCount = 2;
                var subTypeName = typeNames[1];
                if (subTypeName == "")
                    return "";
                if (subTypeName == "")
                    return "";
                if (subTypeName == "")
                    return "";
                return "" + typeNames[1];
            });
        }
        else if (topTypeName == "")
        {
            typeName = CybeLor.Global.Run(() =>
            {
                if (typeLevel == 1)
                {
                    typeLevelCount = 1;
                    return "";
                }
                typeLevelCount = 2;
                if (typeNames[1] == "")
                    return "";
                return "" + typeNames[1];
            });
        }
        else if (topTypeName == "")
        {
            typeName = CybeLor.Global.Run(() =>
            {
                if (typeLevel == 1)
                {
                    typeLevelCount = 1;
                    return "";
                }
                typeLevelCount = 2;
                return "" + typeNames[1];
            });
        }
        else
        {
            typeName = CybeLor.Global.Run(() =>
            {
                if (typeLevel == 1)
                {
                    typeLevelCount = 1;
                    return ConvertToCamelCase(topTypeName);
                }
                typeLevelCount = 2;
                // For example, "Foo.Bar", whose first segment matches none of the fixed names,
                // gives the prefix "fooBar" with two segments consumed.
                return ConvertToCamelCase(topTypeName) + typeNames[1];
            });
        }

        // get complete name of type
        if (typeLevelCount == typeLevel)
            return import.TryAdd(typeName, name);
        // Otherwise the prefix is joined with the last one, two and then three segments, limited
        // to the segments the prefix left over, and the first free key wins. For "Foo.Bar.Baz.Qux"
        // this tries "fooBarQux" and then "fooBarBazQux", then returns false because only two
        // segments remain.
        var childTypeName = typeName + typeNames[typeLevel - 1];
        if (import.TryAdd(childTypeName, name))
            return true;
        if (typeLevel - typeLevelCount <= 1)
            return false;
        childTypeName = typeName + typeNames[typeLevel - 2] + typeNames[typeLevel - 1];
        if (import.TryAdd(childTypeName, name))
            return true;
        if (typeLevel - typeLevelCount <= 2)
            return false;
        childTypeName = typeName + typeNames[typeLevel - 3] + typeNames[typeLevel - 2] + typeNames[typeLevel - 1];
        return import.TryAdd(childTypeName, name);
    }
    
    
    // Create or share script.
    public override ScriptBase Share() => new JintScript(this);


    // Take prepared engine or create a new one.
    Engine TakeOrCreateEngine() =>
        this.engine?.Also(_ => this.engine = null)
        ?? new Engine(this.options!).Also(engine =>
        {
            // Each new engine runs the import scripts, then the member-group scripts, then the
            // fixed scripts, and finally the script text itself.
            foreach (var script in this.importList)
                engine.Execute(script);
            foreach (var script in this.memberGroups)
                engine.Execute(script);
            engine.Execute("");
            engine.Execute("");
            engine.Execute("");
            engine.Execute("");
            engine.Execute("");
            engine.Execute("");
            engine.Execute(this.finalScriptText);
        });


    // Filter and name conversion of members exposed to script.
    sealed class MemberNameCache
    {
        // Default instance.
        public static readonly MemberNameCache Instance = new();

        // Accept member.
        internal bool Accept(MemberInfo member) => true;

        // Get names of member used in script.
        internal IEnumerable<string> GetNameAliases(MemberInfo member)
        {
            // Only the camel-case name is produced; for example "GetValue" is exposed as
            // "getValue", and a member with an empty name gets no name at all.
            var name = member.Name;
            if (!string.IsNullOrEmpty(name))
                return new[] { ConvertToCamelCase(name) };
            return Array.Empty<string>();
        }
    }


    // Configuration of engine options and scripts around the script.
    sealed class OptionsConfigurer
    {
        // Fields.
        public JintScript owner = null!;
        /// <summary>
        /// Maps a simple type name to its namespace; it is only filled during CompileCore, while
        /// the configurer built in ExecuteCore leaves it null, since ConfigureOptions never uses
        /// it.
        /// </summary>
        public Dictionary<string, string> aliases = null!;
        public HashSet<string> aliasValues = null!;
        public CancellationToken cancellationToken;

        // Configure options of engine.
        internal void ConfigureOptions(Options options)
        {
            // Adding LoggerExtensions lets scripts call the logger extension methods, such as
            // LogInformation, on the context's logger.
            options.AddExtensionMethods(typeof(LoggerExtensions));
            this.owner.Options.ExtensionTypes?.Let(types => options.AddExtensionMethods(types.ToArray()));
            // Single-dimensional arrays reach the script as ArrayWrapper objects.
            options.AddObjectConverter(ArrayConverter.Instance);
            // Assemblies are allowed only when the compiled set has entries.
            if (this.owner.assemblies.IsNotEmpty())
                options.AllowClr(this.owner.assemblies!.ToArray());
            options.AllowClrWrite(true);
            options.AllowOperatorOverloading(true);
            options.CatchClrExceptions();
            // The token lets Jint stop a running script with ExecutionCanceledException, which
            // ExecuteCore turns into OperationCanceledException.
            options.CancellationToken(this.cancellationToken);
            // The resolver is set by CompileCore and is assumed to be present here.
            options.SetTypeResolver(this.owner.typeResolver!);
        }

        // Add scripts to run before the script.
        internal void AddPreScripts(Dictionary<string, string> typeGroups)
        {
            // One import script is built from each pair of group name and module name.
            foreach (var pair in typeGroups)
                this.owner.importList.Add("" + pair.Key + "" + pair.Value + "");
        }

        // Add scripts to run after the pre-scripts.
        internal void AddPostScripts(Dictionary<string, string> typeGroups)
        {
            foreach (var (name, value) in this.aliases)
            {
                // This finds the first group whose module is the type's namespace; when there is
                // none, the default pair gives a null key and the alias is skipped.
                var groupName = typeGroups.FirstOrDefault(it => it.Value == value).Key;
                if (!string.IsNullOrEmpty(groupName))
                    this.owner.memberGroups.Add("" + name + "" + groupName + "" + name);
            }
        }
    }


    // Registration of alias of type.
    sealed class AliasRegistrar
    {
        // Fields.
        public Type type = null!;
        public OptionsConfigurer configurer = null!;

        // Register alias.
        internal void RegisterAlias(string alias)
        {
            // A later type with the same simple name overwrites the earlier alias.
            this.configurer.aliases[this.type.Name] = alias;
            this.configurer.aliasValues.Add(alias);
        }
    }
}
