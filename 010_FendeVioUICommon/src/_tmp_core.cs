namespace FendeVio.Core.Infrastructure { public interface IErrorLogger {} public sealed class AppUpdateInfo {} }
