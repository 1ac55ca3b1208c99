// Stand-in for Godot's signal source generator: for each [Signal] delegate void XEventHandler(...)
// in a partial class it gives that class SignalName.X and an event X, raised by EmitSignal(SignalName.X, ...).
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

[Generator]
public class SignalGenerator : IIncrementalGenerator
{
	private const string Suffix = "EventHandler";

	public void Initialize(IncrementalGeneratorInitializationContext context)
	{
		var signals = context.SyntaxProvider.CreateSyntaxProvider(
			(node, _) => node is DelegateDeclarationSyntax signal && signal.Parent is ClassDeclarationSyntax
				&& signal.Identifier.Text.EndsWith(Suffix)
				&& signal.AttributeLists.SelectMany(list => list.Attributes).Any(attribute => attribute.Name.ToString() == "Signal"),
			(syntax, _) => (DelegateDeclarationSyntax)syntax.Node);

		context.RegisterSourceOutput(signals.Collect(), (output, delegates) =>
		{
			foreach (var owner in delegates.GroupBy(signal => ((ClassDeclarationSyntax)signal.Parent).Identifier.Text))
			{
				var names = new StringBuilder();
				var events = new StringBuilder();
				foreach (var signal in owner)
				{
					string handler = signal.Identifier.Text;
					string name = handler.Substring(0, handler.Length - Suffix.Length);
					names.Append($"\t\tpublic const string {name} = \"{name}\";\n");
					events.Append($"\tpublic event {handler} {name} {{ add => Connect(SignalName.{name}, value); remove => Disconnect(SignalName.{name}, value); }}\n");
				}
				// The generated SignalName is a static class of const strings. Godot's generator
				// gives StringName fields in a class derived from the base type's SignalName.
				output.AddSource(owner.Key + ".Signals.g.cs", $"partial class {owner.Key}\n{{\n\tpublic static class SignalName\n\t{{\n{names}\t}}\n{events}}}\n");
			}
		});
	}
}
