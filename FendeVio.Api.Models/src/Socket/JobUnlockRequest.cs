/*
 * Names by id the job to unlock; it has no other fields.
 */
namespace FendeVio.Api.Models.Socket;

public class JobUnlockRequest
{
    public string JobId { get; set; }
}
