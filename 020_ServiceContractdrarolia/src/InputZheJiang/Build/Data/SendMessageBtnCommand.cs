/*
 * Holds one button name as a plain settable string, with no behavior.
 */
namespace ServiceContract.drarolia.InputZheJiang.Build.Data {
    public class SendMessageBtnCommand {
        public string BtnName { get; set; }
    }
}
