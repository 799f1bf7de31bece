// Stand-in for MultiTools' loader of the OMSI module (Nokia.CareSuite.ProductAdaptation).
using Nokia.Omsi.Module.v20;

namespace Nokia.CareSuite.ProductAdaptation
{
    public interface IOmsiLoader
    {
        OmsiModule OmsiModule { get; }
    }

    public sealed class OmsiLoader : IOmsiLoader
    {
        public OmsiModule OmsiModule { get; } = new OmsiModule();
    }
}
