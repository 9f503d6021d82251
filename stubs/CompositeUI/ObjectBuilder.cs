// Stand-in for the Composite UI Application Block's ObjectBuilder attributes (Microsoft.Practices.ObjectBuilder), written from src's calls.
using System;

namespace Microsoft.Practices.ObjectBuilder
{
    /// <summary>Marks the constructor the builder calls; its parameters are resolved as services.</summary>
    [AttributeUsage(AttributeTargets.Constructor)]
    public sealed class InjectionConstructorAttribute : Attribute { }

    /// <summary>The builder sets the property (or parameter) to a new object built in the same work item.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public sealed class CreateNewAttribute : Attribute { }

    /// <summary>Objects told by the builder when they are built up and torn down.</summary>
    public interface IBuilderAware
    {
        void OnBuiltUp(string id);
        void OnTearingDown();
    }

    /// <summary>Context handed to Enterprise Library assemblers.</summary>
    public interface IBuilderContext { }
}
