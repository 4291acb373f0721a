/*
 * Declares one synchronous method that records a text message.
 */
namespace WelnoNix.Core.Entities.Interfaces.Logger;

public interface IApplicationStatusLogger
{
    void Log(string message);
}
