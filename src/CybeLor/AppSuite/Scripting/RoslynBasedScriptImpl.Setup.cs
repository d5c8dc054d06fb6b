using System;
using System.Collections.Generic;
using CybeLor.Collections;

namespace CybeLor.AppSuite.Scripting;

partial class RoslynBasedScriptImpl
{
	// Namespaces which every C# script imports: in assemblies that Roslyn references by default, and
	// the logging abstractions which the module ships with and references from the application's directory.
	static readonly string[] DefaultNamespaces =
	[
		"System",
		"System.Collections.Generic",
		"System.Text",
		"System.Threading",
		"System.Threading.Tasks",
		"Microsoft.Extensions.Logging",
	];


	// Collect namespaces to import from defaults and options.
	void SetupCompilationNamespaces(ISet<string> namespaces)
	{
		namespaces.AddAll(DefaultNamespaces);
		if (this.Options.ImportedNamespaces is { } importedNamespaces)
			namespaces.AddAll(importedNamespaces);
	}


	// Collect types to import statically (and so to reference) from options.
	void SetupCompilationTypes(ISet<Type> types)
	{
		if (this.Options.ImportedTypes is { } importedTypes)
			types.AddAll(importedTypes);
		if (this.Options.ExtensionTypes is { } extensionTypes)
			types.AddAll(extensionTypes);
	}
}
