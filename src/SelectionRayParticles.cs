/*
 * Aims and sizes a ray effect from its parent's origin toward a chosen prize. The local x and y of
 * the prize's parent give the distance and the angle; the sprite is scaled to that distance, the
 * object is rotated about z and moved onto the prize, and the sprite takes the prize's ray color
 * unless colors are static, with a leading ray set to 0.25 alpha.
 */
using System;
using UnityEngine;

public class SelectionRayParticles : MonoBehaviour {

    #region Repo Tuners
    private const float ANGLE_ADJUSTMENT_FOR_RAY_WIDTH    = 6.0f;
    private const float ANGLE_ADJUSTMENT_FOR_PARTICLE_START_ROTATION = -90.0f;

    private const float LENGTH_SCALE_MIN = 2.0f;
    private const float LENGTH_SCALE_MAX = 3.0f;
    #endregion
    
	public ParticleSystem _baseRay;
	public ParticleSystem _secondaryRay;
	public SpriteRenderer _baseRaySpite;

	public void SetUpSelectionRay(LightsSelectionPrize selectedPrize, float currentSpinSpeed, bool staticColors, bool leadingRay = false) {
        Vector3 instancePosition = selectedPrize.transform.parent.localPosition;
        
        // trig calculations: 
        float angle = (float) Math.Asin(instancePosition.y / Math.Sqrt(Math.Pow(instancePosition.x,2) + Math.Pow(instancePosition.y,2)));
        // Distance from the origin; at 5, the sprite is scaled to 3.75 wide and 2.5 tall.
        float length = (float) Math.Sqrt(Math.Pow(instancePosition.x,2) + Math.Pow(instancePosition.y,2));
        
        // set up the angle and length of the ray for the sprite
        _baseRaySpite.gameObject.transform.localScale = new Vector3(length * 0.75f, (length * 0.5f), 1.0f);

        // Asin alone only covers -90° to 90°, so the left half is mirrored. For (3, 4) the angle
        // is 53.13°; for (-3, 4) it becomes -53.13 - 180 = -233.13°, which points the same way as
        // 126.87°.
        angle *= Mathf.Rad2Deg;
        if (instancePosition.x < 0) {
            angle *= -1;
            angle -= 180;
        }
        transform.localRotation = Quaternion.Euler(transform.localRotation.x, transform.localRotation.y, angle);
        transform.position = selectedPrize.transform.position;
        if(!staticColors) {    
            _baseRaySpite.color = selectedPrize._primaryRayColor;
        }
        // A leading ray keeps the prize's primary color at 0.25 alpha, overriding the static-color
        // choice.
        if(leadingRay) {
            _baseRaySpite.color = new Color(selectedPrize._primaryRayColor.r, selectedPrize._primaryRayColor.g, selectedPrize._primaryRayColor.b, 0.25f);
        }
    }
}
