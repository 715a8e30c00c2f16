// Stand-in for ReactiveUI.Fody's [Reactive] attribute (not served): a marker only; PropertyChanged.Fody weaves the properties.
namespace ReactiveUI.Fody.Helpers { [System.AttributeUsage(System.AttributeTargets.Property)] public sealed class ReactiveAttribute : System.Attribute { } }
