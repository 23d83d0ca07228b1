// Stand-in for ReactiveUI.Fody's [Reactive] (here a plain attribute: properties are not woven), written from this project's callers.
using System;

namespace ReactiveUI.Fody.Helpers
{
    /// <summary>
    /// Setting a marked property raises no change notification here, unlike ReactiveUI.Fody, whose
    /// weaving makes the setter raise PropertyChanged.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ReactiveAttribute : Attribute { }
}
