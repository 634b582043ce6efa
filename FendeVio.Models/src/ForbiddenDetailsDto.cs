/*
 * Plain data holder whose Code, Action and Message start empty, while RequiredRole and ResourceWrn
 * may stay null.
 */
namespace FendeVio.Models
{
    public sealed class ForbiddenDetailsDto
    {
        public string? RequiredRole { get; set; }

        public string? ResourceWrn { get; set; }

        public string Code { get; set; } = "";

        public string Action { get; set; } = "";

        public string Message { get; set; } = "";
    }
}
