/*
 * Holds a target integer and eases a displayed float toward it with SmoothDamp on every read of
 * value, rounding half away from zero.
 */
using UnityEngine;

//hp,coin이 자연스럽게 올라가게 하기위한 숫자
public class SlideNumber  {
	int realvalue;
	float displayvalue;
	float speed;
	
	public float smoothtime = 0.5f;
 
	public SlideNumber(float t){
		smoothtime = t;
	}
	
	public void SetValue(int t){
		realvalue=t;
		displayvalue = t;
	}
 
	public int value {
		get {
			displayvalue = Mathf.SmoothDamp(displayvalue, realvalue, ref speed, smoothtime);
			return (int)(displayvalue < 0 ? displayvalue - 0.5f : displayvalue + 0.5f);
		}
		
		set {
			realvalue = value;
		}
	}
}
