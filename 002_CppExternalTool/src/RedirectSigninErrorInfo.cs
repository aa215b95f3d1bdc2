/*
 * Holds an error number and message as two settable strings.
 */
namespace CppExternalTool {
    public class RedirectSigninErrorInfo {
        public string Number { get; set; }
        public string Message { get; set; }

        public RedirectSigninErrorInfo() {
        }
    }
}
