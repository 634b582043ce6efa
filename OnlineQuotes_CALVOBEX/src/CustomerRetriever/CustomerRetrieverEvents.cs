// The completed-event delegate and event arguments of the CustomerRetriever client, in the form the
// web-reference generator gives them (LookupCustomerAsync raises them).
namespace OnlineQuotes_CALVOBEX.CustomerRetriever {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3053")]
    public delegate void LookupCustomerCompletedEventHandler(object sender, LookupCustomerCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3053")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class LookupCustomerCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal LookupCustomerCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public CommitQuoteCustomer Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((CommitQuoteCustomer)(this.results[0]));
            }
        }
    }

}
