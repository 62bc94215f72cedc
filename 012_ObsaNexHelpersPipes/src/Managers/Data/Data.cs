// Imported by PipeManager; holds no types yet.
namespace ObsaNex.Helpers.Pipes.Managers.Data
{
}
