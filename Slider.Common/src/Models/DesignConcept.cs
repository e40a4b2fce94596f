/*
 * Holds design settings and has no behaviour: a primary shape with added shapes, a secondary
 * shape, module settings, border style, background blocks and optional rounded-rectangle
 * smoothing.
 */
namespace Slider.Common.Models
{
	public class DesignConcept
	{
		public ShapeConcept PrimaryShape;
		public ShapeConcept[] Primary_AddShapes;

		public ShapeConcept SecondaryShape;

		public int ModuleShape;
		public ShapeConcept[] Module_AddShapes;

		public int OverlayModule;

		public float[] ModuleAdjustments;

		public bool RectangleSmooth = false;
		public float RectangleSmoothRadius = 0.0111f;

		public int BorderStyle;

		public bool SetBGBlocks = false;

		public int MergeModule = 0;
	}
}
