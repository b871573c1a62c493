/*
 * Shows a damage number in the world: ShowDamageNumber creates a new object at the hit position
 * that carries a Text with the damage rounded to a whole number, plus this component, whose Update
 * lifts it at RiseSpeed and destroys it once LifeTime seconds have passed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SELSAREL.FX
{
    /// <summary>
    /// A damage number shown where a hit landed; it rises and fades out after a moment.
    /// </summary>
    public class HitMarkerEffect : MonoBehaviour
    {
        public float LifeTime = 1f;
        public float RiseSpeed = 1f;

        private float age;

        public static void ShowDamageNumber(Vector3 position, float damage, bool critical)
        {
            // Mathf.RoundToInt rounds a .5 to the even number, so 12.5 shows as 12.
            var numberObject = new GameObject("Damage Number " + Mathf.RoundToInt(damage));
            numberObject.transform.position = position;
            numberObject.AddComponent<Text>().text = Mathf.RoundToInt(damage).ToString();
            numberObject.AddComponent<HitMarkerEffect>();
        }

        private void Update()
        {
            transform.position += Vector3.up * RiseSpeed * Time.deltaTime;
            age += Time.deltaTime;
            if (age >= LifeTime)
            {
                Destroy(gameObject);
            }
        }
    }
}
