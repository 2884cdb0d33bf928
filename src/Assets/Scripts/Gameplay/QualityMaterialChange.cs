/*
 * At Start, swaps this renderer's material for the fallback when quality is below minimumQuality,
 * or on any mobile platform if alwaysOnMobile is set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD
{
	public class QualityMaterialChange : MonoBehaviour
	{
		[SerializeField]
		private bool alwaysOnMobile = false;

		[SerializeField]
		private Material fallbackMaterial;

		[SerializeField]
		private int minimumQuality = 1;

		private void Start()
		{
			if(QualitySettings.GetQualityLevel() < minimumQuality || (alwaysOnMobile && Application.isMobilePlatform))
			{
				GetComponent<Renderer>().material = fallbackMaterial;
			}
		}
	}
}
