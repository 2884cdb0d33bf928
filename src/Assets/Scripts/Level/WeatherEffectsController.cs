// Weather of the level: the snowfall effect shows on Snow levels only.
using UnityEngine;

namespace com.lordelix.TIAD {
    public class WeatherEffectsController : MonoBehaviour {
        [SerializeField] private GameObject snowEffect;

        private static WeatherEffectsController instance;

        private void Awake() {
            instance = this;
        }

        public static void SetWeather(LevelGeneration.TileSet tileSet) {
            if (instance != null) {
                instance.snowEffect.SetActive(tileSet == LevelGeneration.TileSet.Snow);
            }
        }
    }
}
