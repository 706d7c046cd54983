/*
 * Exposes one read-only typed value through a covariant generic interface.
 */
namespace ElteLix.ManagedPrintServices.Client.Agent.Common
{
    /// <summary>
    /// Because T is out, an IAttribute&lt;string&gt; can be used as an IAttribute&lt;object&gt;.
    /// </summary>
    public interface IAttribute<out T>
    {
        T Value { get; }
    }
}
