/*
 * Four values coded 10 to 40: planar or pseudo-stereo, each with an anaglyph variant.
 */
namespace Support.dal {
    public enum VisionSystem {
        plane2D = 10,
        plane2DAnaglyph = 20,
        pseudoStereo3D = 30,
        pseudoStereo3DAnaglyph = 40
    }
}
