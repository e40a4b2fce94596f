/*
 * Data for one shape in a design concept, plus an enum of custom shape kinds; ShapeConcept has
 * fields and defaults only.
 */
namespace Slider.Common.Models
{
	public enum CustomShapeType
	{
		None,
		Chart,
		LinkedRangeShape
	}

	public class ShapeConcept
	{
		public int Concept_Shape;

		public float Brightness;

		public float[][] RandomAdjustments;
		public float BorderWidth;

		public float Height = 1f;

		public int BGColor = 5;

		public int BorderStyle = 1;

		public int BorderColor = 5;

		public float BorderTransperancy;

		public int Position;

		public int Minimum = 1;
		public int Maximum = 1;

		public bool OverlayParent = true;

		public int Scale;

		public float Rotation;

		/// <summary>
		/// A nested ShapeConcept, so concepts can form a chain or tree through this field.
		/// </summary>
		public ShapeConcept TextureShape;

		public int PatternType;

		public float Transparency;

		public bool NewShapeNewSlide;

		public bool SoftEdges;

		public float WidthFact;

		public float HeightFact;
		
	}
}
