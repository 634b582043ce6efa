namespace FendeVio.Services.Exports
{
}
