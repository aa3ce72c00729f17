// Stands in for FluffyUnderware Curvy's SplineController (Curvy Splines 2.x), with its position mode set to world
// units: Position and AbsolutePosition are both the distance along Spline in world units.
// While playing it moves its object along the spline at Speed units per second, one step per fixed step (the game's
// run clock is the fixed step too, and RunnerController empties Update, the hook left to subclasses here), placing
// the object's position and rotation on the curve; at the spline's end it stays there.
// SwitchTo moves it onto another spline: at once when stopped or with no duration, otherwise by blending from the
// current spline to the destination over `duration` seconds while both advance.
using UnityEngine;

namespace FluffyUnderware.Curvy.Controllers
{
    public class SplineController : MonoBehaviour
    {
        CurvySpline spline;
        float position;
        bool playing;
        CurvySpline switchTarget;
        float switchPosition;
        float switchDuration;
        float switchElapsed;

        public CurvySpline Spline
        {
            get { return spline; }
            set { spline = value; switchTarget = null; }
        }

        /// <summary>Units per second.</summary>
        public float Speed { get; set; }

        /// <summary>Distance along Spline in world units.</summary>
        public float Position
        {
            get { return position; }
            set { position = value; }
        }

        public float AbsolutePosition
        {
            get { return Position; }
            set { Position = value; }
        }

        /// <summary>Where the controller stands when it starts.</summary>
        public float InitialPosition { get; set; }

        public bool IsPlaying => playing;

        public void Play()
        {
            playing = true;
        }

        /// <summary>Stops moving; the controller keeps its place.</summary>
        public void Stop()
        {
            playing = false;
            FinishSwitch();
        }

        /// <summary>Moves onto `destinationSpline` at `destinationTF`, blending over `duration` seconds.</summary>
        public void SwitchTo(CurvySpline destinationSpline, float destinationTF, float duration)
        {
            switchTarget = destinationSpline;
            switchPosition = destinationSpline.TFToDistance(destinationTF);
            switchDuration = duration;
            switchElapsed = 0f;
            if (!playing || duration <= 0f)
                FinishSwitch();
        }

        protected virtual void Start()
        {
            position = InitialPosition;
        }

        protected virtual void Update()
        {
        }

        protected virtual void FixedUpdate()
        {
            if (!playing || spline == null)
                return;
            float step = Speed * Time.fixedDeltaTime;
            position = Mathf.Clamp(position + step, 0f, spline.Length);
            Vector3 pos = spline.InterpolateByDistance(position);
            Quaternion rot = spline.GetOrientationFast(spline.DistanceToTF(position));
            if (switchTarget != null)
            {
                switchElapsed += Time.fixedDeltaTime;
                switchPosition = Mathf.Clamp(switchPosition + step, 0f, switchTarget.Length);
                float t = Mathf.Clamp01(switchElapsed / switchDuration);
                pos = Vector3.Lerp(pos, switchTarget.InterpolateByDistance(switchPosition), t);
                rot = Quaternion.Slerp(rot, switchTarget.GetOrientationFast(switchTarget.DistanceToTF(switchPosition)), t);
                if (t >= 1f)
                    FinishSwitch();
            }
            transform.position = pos;
            transform.rotation = rot;
        }

        void FinishSwitch()
        {
            if (switchTarget == null)
                return;
            spline = switchTarget;
            position = switchPosition;
            switchTarget = null;
        }
    }
}
