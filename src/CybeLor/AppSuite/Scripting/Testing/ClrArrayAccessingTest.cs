/*
 * Self-test, run once per language by the base class, in which a script creates byte and UInt16
 * arrays through its context, fills part of each, overwrites one element and stores the
 * comma-joined contents in Data for checking. The C# and Python sources use the context's
 * PascalCase member names, and JavaScript the camelCase forms, including data for Data. Each
 * script is created with IClrArrayTestContext as its context type and is run against a
 * ClrArrayTestContext.
 */
using NUnit.Framework;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CybeLor.AppSuite.Scripting.Testing;

/// <summary>
/// Self-test that scripts can create, fill, write and join CLR arrays through <see cref="IClrArrayTestContext"/>.
/// </summary>
class ClrArrayAccessingTest(IAppSuiteApplication app) : BaseScriptTest(app, "ClrArrayAccessing")
{
	// Context which works on CLR arrays.
	class ClrArrayTestContext(IApplication app) : MockContext(app), IClrArrayTestContext
	{
		public byte[] CreateByteArray(int count) => new byte[count];
		public ushort[] CreateUInt16Array(int count) => new ushort[count];
		public int FillByteArray(byte[] buffer, int offset, int count) => Fill(buffer, offset, count, i => (byte)i);
		public int FillUInt16Array(ushort[] buffer, int offset, int count) => Fill(buffer, offset, count, i => (ushort)i);
		/// <summary>
		/// Skip and Take clamp out-of-range offsets and counts, so such a range joins fewer values
		/// instead of throwing.
		/// </summary>
		public string JoinByteArray(byte[] buffer, int offset, int count) => string.Join(",", buffer.Skip(offset).Take(count));
		public string JoinUInt16Array(ushort[] buffer, int offset, int count) => string.Join(",", buffer.Skip(offset).Take(count));
		static int Fill<T>(T[] buffer, int offset, int count, Func<int, T> sequence)
		{
			// Clamps count to what fits after offset and never below zero. For example, length 3,
			// offset 1 and count 2 fill indexes 1 and 2, while an offset past the end gives 0 and
			// writes nothing.
			count = Math.Max(0, Math.Min(count, buffer.Length - offset));
			for (var i = 0; i < count; ++i)
				buffer[offset + i] = sequence(i);
			return count;
		}
	}

	// Create script.
	protected override IScript OnCreateScript(ScriptLanguage language) =>
		ScriptManager.Default.CreateScript(language, language switch
		{
			ScriptLanguage.CSharp => """
				var bytes = Context.CreateByteArray(4);
				Context.FillByteArray(bytes, 0, 4);
				bytes[3] = 9;
				var words = Context.CreateUInt16Array(3);
				Context.FillUInt16Array(words, 1, 2);
				Context.Data["Bytes"] = Context.JoinByteArray(bytes, 0, 4);
				Context.Data["Words"] = Context.JoinUInt16Array(words, 0, 3);
				""",
			ScriptLanguage.Python => """
				bytes = Context.CreateByteArray(4)
				Context.FillByteArray(bytes, 0, 4)
				bytes[3] = 9
				words = Context.CreateUInt16Array(3)
				Context.FillUInt16Array(words, 1, 2)
				Context.Data["Bytes"] = Context.JoinByteArray(bytes, 0, 4)
				Context.Data["Words"] = Context.JoinUInt16Array(words, 0, 3)
				""",
			ScriptLanguage.JavaScript => """
				const bytes = Context.createByteArray(4);
				Context.fillByteArray(bytes, 0, 4);
				bytes[3] = 9;
				const words = Context.createUInt16Array(3);
				Context.fillUInt16Array(words, 1, 2);
				Context.data["Bytes"] = Context.joinByteArray(bytes, 0, 4);
				Context.data["Words"] = Context.joinUInt16Array(words, 0, 3);
				""",
			_ => throw new NotImplementedException($"Unsupported language: {language}.")
		}, new ScriptOptions { ContextType = typeof(IClrArrayTestContext) });

	// Run script.
	protected override async Task OnRunScriptAsync(IScript script, CancellationToken cancellationToken)
	{
		var context = new ClrArrayTestContext(this.Application);
		await script.RunAsync(context, cancellationToken);
		// Expected values: the bytes are filled 0,1,2,3 and element 3 is then set to 9; the words
		// start as 0,0,0, and the fill writes 0 at index 1 and 1 at index 2, giving 0,0,1.
		Assert.That(context.Data["Bytes"], Is.EqualTo("0,1,2,9"));
		Assert.That(context.Data["Words"], Is.EqualTo("0,0,1"));
	}
}
