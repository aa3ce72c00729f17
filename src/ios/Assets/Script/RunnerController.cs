/*
 * Extends Curvy's SplineController with a static Instance and jump settings. Awake registers only
 * the first instance. Update is overridden with an empty body that does not call the base, so the
 * base class's per-frame work in Update does not run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;
using FluffyUnderware.DevTools;

public class RunnerController : SplineController {
    public static RunnerController Instance;

     [Section("Jump")]
        public float JumpHeight = 20;
        public float JumpSpeed = 0.5f;
        public AnimationCurve JumpCurve = AnimationCurve.Linear(0, 0, 1, 1);
        public float Gravity = 10f;
         private void Awake() {
            if(Instance == null){
                    Instance = this ;
            }
        }
    // Update is called once per frame
        protected override void Update() {
           
        }
        IEnumerator _Jump() {
            
            yield return null ;
        }
        public void OnCPReached(CurvySplineMoveEventArgs e) {
        }
        public void OnEndCPReached(CurvySplineMoveEventArgs e) {
        }
}
