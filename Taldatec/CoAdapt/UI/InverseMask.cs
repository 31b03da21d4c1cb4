/*
 * Image whose rendering material is a copy with the stencil comparison set to NotEqual, so it
 * draws only where the mask's stencil value is not present.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI
{
	public class InverseMask : Image
	{
		public override Material materialForRendering
		{
			get
			{
				// Builds a new Material on every access to this property.
				Material m = new Material(base.materialForRendering);
				m.SetInt("_StencilComp", (int)UnityEngine.Rendering.CompareFunction.NotEqual);
				return m;
			}
		}
	}
}
