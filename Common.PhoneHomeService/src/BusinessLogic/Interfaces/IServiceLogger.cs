/*
 * Logging contract with six severity levels; each takes any object except Audit, which takes a
 * string.
 */
namespace Common.PhoneHomeService.BusinessLogic.Interfaces {

    public interface IServiceLogger {
        
        void Debug(object message);
        void Audit(string message);
        void Info(object message);
        void Warn(object message);
        void Error(object message);
        void Fatal(object message);
    }

}
