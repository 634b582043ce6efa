/*
 * Asks to lock a job by id; Force stays false unless the caller sets it.
 */
namespace FendeVio.Api.Models.Socket;

public class JobLockRequest
{
    public string JobId { get; set; }
    public bool Force { get; set; } = false;
}
