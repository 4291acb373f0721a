/*
 * Port contracts with an asynchronous Handle, one taking a contravariant input.
 */
namespace WelnoNix.Core.Entities.Interfaces.Port;

public interface IPort
{
    ValueTask Handle();
}

public interface IPort<in T>
{
    ValueTask Handle(T dto);
}
