/*
 * Ways a UI particle can be drawn, with implicit values zero and one.
 */
namespace UiParticles
{
    public enum UiParticleRenderMode
    {
        Billboard,
        StreachedBillboard
    }
}
