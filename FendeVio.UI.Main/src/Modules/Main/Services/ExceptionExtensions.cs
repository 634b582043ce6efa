namespace FendeVio.Modules.Main.Services
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// The innermost exception of an aggregate: the one that holds the message worth showing.
        /// </summary>
        public static Exception GetRootException(this AggregateException exception)
        {
            Exception root = exception.Flatten();
            while (root.InnerException != null)
            {
                root = root.InnerException;
            }

            return root;
        }
    }
}
