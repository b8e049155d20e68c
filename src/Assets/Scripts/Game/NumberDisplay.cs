/*
 * Shows a number on a row of digit objects by swapping their materials, least significant digit
 * first, with the blank material for leading positions and for zero or negative values. Blink
 * flashes the current number five times and stops early if the number changes.
 */
using UnityEngine;
using System.Collections;

public class NumberDisplay : MonoBehaviour {
    public GameObject[] Numbers;
    public Material[] NumberMaterials;
    public Material NumberNone;
    private int _number;

    public int Number {
        get {
            return _number;
        }
        set {

            if (_number == value)
                return;
            
            _number = value;
            SetNumberMaterials(_number);
        }

    }
    
    void Start () {
        SetNumberMaterials(_number);
    }


    private void SetNumberMaterials(int number) {
        if (number <= 0) {
            foreach (GameObject g in Numbers) {
                g.GetComponent<Renderer>().material = NumberNone;
            }
        } else {
            int Unit = number;
            int i = 0;
            for (int j = 0; j < Numbers.Length; j++) {
                // Example: 42 on three objects gives 2, 4, then blank; digits beyond
                // Numbers.Length are dropped.
                int digit = Unit % 10;
                if (Unit == 0)
                    Numbers[i++].GetComponent<Renderer>().material = NumberNone;
                else
                    Numbers[i++].GetComponent<Renderer>().material = NumberMaterials[digit];
                Unit /= 10;
            }
        }
    }

    private IEnumerator BlinkNumber(int number) {
        // Zero already shows blank, so there is nothing to flash.
        if (number == 0) yield break;
        if (GetComponent<AudioSource>() != null)
            GetComponent<AudioSource>().Play();
        for (int i = 0; i < 5; i++) {
            yield return new WaitForSeconds(0.5f);
            SetNumberMaterials(0);
            if (number != _number) break;
            yield return new WaitForSeconds(0.5f);
            if (number != _number) break;
            SetNumberMaterials(number);
        }
        // Shows the current value, including one changed during the flash.
        SetNumberMaterials(_number);
    }

    public void Blink() {
        StartCoroutine(BlinkNumber(_number));
    }
}
