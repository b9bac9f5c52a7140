/*
 * Drives a camera that circles a pivot point at a set distance, easing each of its values toward a
 * target every time the scene node it owns reports a move. Setters either snap a value and its
 * target together or set only the target. OnUpdate then moves distance, zoom, pivot, rotation and
 * yaw toward their targets and rebuilds the world transform and position. UpdateViewport is called
 * separately with the frame size. It pushes position, pivot and zoom into the Lens and notifies
 * subscribers only when something has changed since the last notification. Values are clamped to
 * the public ranges only while smoothingEnabled is true.
 */
using System;
using Microsoft.Xna.Framework;
using Geometry;

namespace App.Input {
    public sealed class OrbitCamera {
        protected ViewportKey viewport;
        
        enum CameraMode {
            Follow,
            Orbit
        }
        
        CameraMode mode;
        
        /// <summary>
        /// Pitch and targetPitch start at InitialPitch, whose field initializer has already run, so
        /// both are -1.1. The node is created on the scene body, so its moved event drives
        /// OnUpdate. The lens starts in orbit mode with near and far taken from lensRange and an
        /// aspect ratio of 1 until UpdateViewport supplies the real ratio.
        /// </summary>
        public OrbitCamera (
                ActorScene scene, 
                FloatRange lensRange
            ) {
            pitch = 
                targetPitch = 
                InitialPitch;
            animator = new Node(scene.Body);
            animator.AddMovedHandler(this.OnUpdate);
            animator.AddAttachedHandler(this.OnRender);
            
            SetOrbitProjection(DefaultZoom, lensRange.Minimum, lensRange.Maximum, 1f);
        }
		
		public Lens GetLens() {
			return lens;
		}
		
		private Lens lens = new Lens();
        
        /// <summary>
        /// Fraction of the remaining pivot gap covered per update: at 1 the pivot lands on its
        /// target at once, and at 0.5 a gap of 10 units shrinks to 5.
        /// </summary>
        float panSpeed = 1;
        
        public float GetPanSpeed() {
            return panSpeed;
        }
        
        public void SetPanSpeed(
                float value
            ) {
            Guard.AssertFinite(value);
            panSpeed = value;
        }
        
        float zoomSpeed = 10;
        
        public float GetZoomSpeed() {
            return zoomSpeed;
        }
        
        public void SetZoomSpeed(
                float value
            ) {
            Guard.AssertFinite(value);
            zoomSpeed = value;
        }
        
        /// <summary>
        /// Bounds applied by the distance setters only while smoothingEnabled is set; distance
        /// itself stays 0 until a setter runs.
        /// </summary>
        public readonly FloatRange distanceRange = new FloatRange(
                200, 3000
            );
        float distance;
        
        public float GetDistance() {
            return distance;
        }
        
        /// <summary>
        /// When false, every setter stores its value unclamped, so pitch, yaw, zoom and distance
        /// may leave their ranges.
        /// </summary>
        public bool smoothingEnabled = false;
        
        /// <summary>
        /// Sets both current and target, so OnUpdate has nothing to ease; SetTargetDistance instead
        /// lets the change play out through distanceSmoothing.
        /// </summary>
        public void SetDistance(
                float value
            ) {
            Guard.AssertFinite(value);
            distance = 
                targetDistance =
                smoothingEnabled 
                ? 
                distanceRange.Clamp(value) 
                : 
                value;
        }
        
        /// <summary>
        /// Passed to Approach as a fraction of the remaining gap; the default of 1 makes each
        /// update jump straight to the target distance.
        /// </summary>
        float distanceSmoothing = 1;
        
        public float GetDistanceSmoothing() {
            return distanceSmoothing;
        }
        
        public void SetDistanceSmoothing(
                float value
            ) {
            Guard.AssertFinite(value);
            distanceSmoothing = value;
        }
        
        /// <summary>
        /// Radians, used as the angle about the X axis when the rotation is built.
        /// </summary>
        public float InitialPitch = -1.1f;
        public readonly FloatRange pitchRange = new FloatRange(
                -1.1f, 0f
            );
        float pitch;
        
        public float GetPitch() {
            return pitch;
        }
        
        /// <summary>
        /// Rejects values outside pitchRange even when smoothing is off, then records the value and
        /// snaps the current pitch to it through SetPitch.
        /// </summary>
        public void SetInitialPitch(
                float value
            ) {
            Guard.Assert(
                    pitchRange.Contains(value)
                );
            SetPitch(
                InitialPitch = value
            );
        }
        
        /// <summary>
        /// Setting snapRotation makes the next OnUpdate build the rotation directly from heading
        /// and pitch, instead of slerping toward it.
        /// </summary>
        public void SetPitch(
                float value
            ) {
            Guard.AssertFinite(value);
            pitch = 
                targetPitch =
                smoothingEnabled 
                ? 
                pitchRange.Clamp(value) 
                : 
                value;
            snapRotation =
            targetRotationDirty = true;
        }
        
        float targetPitch;

        public float GetTargetPitch() {
            return targetPitch;
        }
        
        /// <summary>
        /// Only marks the target rotation dirty, so OnUpdate recomputes targetRotation and the
        /// camera turns there gradually by slerp.
        /// </summary>
        public void SetTargetPitch(
                float value
            ) {
            Guard.AssertFinite(value);
            targetPitch = 
                smoothingEnabled 
                ? 
                pitchRange.Clamp(value) 
                : 
                value;
            targetRotationDirty = true;
        }
        
        /// <summary>
        /// Heading in radians about the world Y axis; current and target both start at HeadingStep.
        /// </summary>
        float heading = HeadingStep;
        float targetHeading = HeadingStep;

        public float GetHeading() {
            return heading;
        }
        
        public void SetHeading(
                float value
            ) {
            Guard.AssertFinite(value);
            heading = 
                targetHeading = value;
            snapRotation =
            targetRotationDirty = true;
        }
        
        public float GetTargetHeading() {
            return targetHeading;
        }
        
        public void SetTargetHeading(
                float value
            ) {
            Guard.AssertFinite(value);
            targetHeading = value;
            targetRotationDirty = true;
        }
        
        public readonly FloatRange yawRange = new FloatRange(
                100f, 340f
            );
        float yaw = 100;
        
        public float GetYaw() {
            return yaw;
        }
        
        /// <summary>
        /// Clamps once, then passes the result to SetTargetYaw so current and target match.
        /// MarkDirty fires only on a real change, so repeating the same value does not force a
        /// viewport notification.
        /// </summary>
        public void SetYaw(
                float value
            ) {
            Guard.AssertFinite(value);
            value = 
                smoothingEnabled
                ? 
                yawRange.Clamp(value) 
                : 
                value;
            SetTargetYaw(value);
            if (yaw != value) {
                yaw = value;
                MarkDirty();
            }
        }
        
        float targetYaw = 100;
        
        public float GetTargetYaw() {
            return targetYaw;
        }
        
        public void SetTargetYaw(
                float value
            ) {
            Guard.AssertFinite(value);
            targetYaw = 
                smoothingEnabled 
                ?
                yawRange.Clamp(value) 
                : 
                value;
        }
        
        /// <summary>
        /// Fraction of the remaining yaw gap closed per call to SmoothYaw.
        /// </summary>
        float yawSmoothing = 0.1f;
        
        public float GetYawSmoothing() {
            return yawSmoothing;
        }
        
        public void SetYawSmoothing(
                float value
            ) {
            Guard.AssertFinite(value);
            yawSmoothing = value;
        }
        
        
        
        public float GetLensNear() {
            return GetLens().Near;
        }
        public float GetLensFar() {
            return GetLens().Far;
        }
        
        float zoom = 0.3f;
        
        public float GetZoom() {
            return zoom;
        }
        
        /// <summary>
        /// Zoom reaches the Lens only through ApplyLens, which runs on the next UpdateViewport;
        /// MarkDirty keeps that call from returning early.
        /// </summary>
        public void SetZoom(
                float value
            ) {
            Guard.AssertFinite(value);
            value = smoothingEnabled ? zoomRange.Clamp(value) : value;
            SetTargetZoom(
                value
            );
            if (zoom != value) {
                zoom = value;
                MarkDirty();
            }
        }
        
        float targetZoom = 0.3f;
        
        public float GetTargetZoom() {
            return targetZoom;
        }
        
        public void SetTargetZoom(
                float value
            ) {
            Guard.AssertFinite(value);
            targetZoom = smoothingEnabled ? zoomRange.Clamp(
                value
            ) : value;
        }
        
        /// <summary>
        /// Fraction of the remaining zoom gap that Approach allows per update: moving from 0.3
        /// toward 0.6 at 0.1 gives a step of 0.03, reaching 0.33.
        /// </summary>
        float zoomSmoothing = 0.1f;
        
        public float GetZoomSmoothing() {
            return zoomSmoothing;
        }
        
        public void SetZoomSmoothing(
                float value
            ) {
            Guard.AssertFinite(value);
            zoomSmoothing = 
                value;
        }
        
        public readonly FloatRange zoomRange = new FloatRange(
                0.15f, .6f
            );

        const float 
            DefaultOffset = 0.0f,
            DefaultZoom = 0.3f;
        
        public const float HeadingStep = 0.62831855f;
        
        Vector3 
            pivot = Vector3.Zero,
            up = Vector3.Up,
            targetPivot = Vector3.Zero,
            position = Vector3.Zero;
		
		/// <summary>
		/// Static, so every OrbitCamera shares one render size, and the last UpdateViewport call on
		/// any instance overwrites it.
		/// </summary>
		static Vector2 renderSize;
        
        Matrix transform = Matrix.Identity;
        Quaternion rotation = Quaternion.Identity;
        Quaternion targetRotation;
        
        public Vector3 GetPivot() {
            return pivot;
        }
        
        /// <summary>
        /// Starts true so the first OnUpdate builds rotation from the initial heading and pitch
        /// rather than slerping from identity; this also assigns targetRotation before it is first
        /// used.
        /// </summary>
        bool snapRotation = true;
        bool targetRotationDirty;

        /// <summary>
        /// Sets both values, so the pivot jumps. While a follow target is set, OnUpdate overwrites
        /// targetPivot on every update.
        /// </summary>
        public void SetPivot(
                Vector3 value
            ) {
            Guard.AssertValid(value);
            pivot =
            targetPivot =
            value;
        }
        
        public Vector3 GetTargetPivot() {
            return targetPivot;
        }
        
        public void SetTargetPivot(
                Vector3 value
            ) {
            Guard.AssertValid(value);
            targetPivot = value;
        }
        
        float targetDistance;
        
        public float GetTargetDistance() {
            return targetDistance;
        }
        
        public void SetTargetDistance(
                float value
            ) {
            Guard.AssertFinite(value);
            targetDistance = 
                smoothingEnabled ? distanceRange.Clamp(
                    value
                ) : value;
        }
        
        public Vector3 GetPosition() {
            return position;
        }
        
        
        
        public Matrix GetTransform() {
            return transform;
        }
        
        
        ControllerChangedHandler updated;
        
        public void AddUpdated(
                ControllerChangedHandler handler
            ) {
            updated += handler;
        }
        
        public void RemoveUpdated(
                ControllerChangedHandler handler
            ) {
            updated -= handler;
        }
        
        void MarkDirtyInternal() {
        }
        
        /// <summary>
        /// The flag makes the next UpdateViewport raise updated even when the size and position are
        /// unchanged.
        /// </summary>
        protected void MarkDirty() {
            dirty = true;
        }
    
        /// <summary>
        /// Writes the lens limits and resets both yaw values to initialYaw, then switches to follow
        /// mode; the lens zoom keeps whatever value zoom currently has.
        /// </summary>
        void SetFollowProjection(
                float initialYaw, float near, float far, float aspectRatio
            ) {
            GetLens().AspectRatio = aspectRatio;
            GetLens().Near = near;
            GetLens().Far = far;
            yaw = initialYaw;
            targetYaw = initialYaw;
            mode = CameraMode.Follow;
            ApplyLens();
        }
        
        /// <summary>
        /// Writes near, far, aspect ratio and zoom directly to the lens and resets current and
        /// target zoom, so no easing happens after the switch.
        /// </summary>
        void SetOrbitProjection(
                float initialZoom, float near, float far, float aspectRatio
            ) {
            GetLens().Near = near;
            GetLens().Far = far;
            GetLens().AspectRatio = aspectRatio;
            GetLens().Zoom = initialZoom;
            zoom = initialZoom;
            targetZoom = initialZoom;
            mode = CameraMode.Orbit;
            ApplyLens();
        }
        
        /// <summary>
        /// Copies the current position, pivot, up vector and zoom into the lens and lets it
        /// recompute using this camera.
        /// </summary>
        void ApplyLens() {
            GetLens().Position = position;
            GetLens().Target = pivot;
            GetLens().Up = up;
            GetLens().Zoom = zoom;
            GetLens().Update(
                    this
                );
        }
        
        public void UpdateViewport(
                FrameSize frame
            ) {
            renderSize = 
                frame.RenderSize;
            Guard.Assert(
                    renderSize.X > 0
                );
            Guard.Assert(
                    renderSize.Y > 0
                );
            // This check must run before dirty is cleared and viewport is replaced below, because
            // it compares against the values from the previous call.
            bool unchanged = 
                    !dirty 
                    && 
                    ViewportKey.Convert(viewport) == 
                    renderSize
                    &&
                    GetPosition() == 
                    lastPosition;
            dirty = false;
            viewport = 
                ViewportKey.Convert(renderSize);
            GetLens().AspectRatio = 
                    renderSize.X / renderSize.Y;
            Guard.AssertFinite(
                    GetLens().AspectRatio
                );
            ApplyLens();
            // Even when nothing here changed, the lens may report itself stale after ApplyLens,
            // and that also forces a notification.
            if (unchanged) {
                unchanged = 
                    GetLens().IsUpToDate();
            }
            // lastPosition advances only on a change, so movement is measured against the position
            // at the last notification.
            if (!unchanged) {
                lastPosition = 
                    GetPosition();
            }
            if (unchanged) {
                return;
            }
            RaiseUpdated();
        }
        
        Node animator;
        
        Vector3 lastPosition;
        
        bool dirty;
        Actor followTarget;
        
        public ViewportKey GetViewport() {
            return viewport;
        }
        
        /// <summary>
        /// Moves current toward target by at most maxStep; callers pass the gap times a smoothing
        /// factor, so maxStep carries the gap's sign. Example: distance 1000, target 2000 and
        /// factor 0.5 give maxStep 500, so distance becomes 1500. With a gap of -100 and factor
        /// 0.1, maxStep is -10 and the step of -100 is cut to -10. Factors of 1 or more land
        /// exactly on the target.
        /// </summary>
        void Approach(
                ref float current,
                float target,
                float maxStep
            ) {
            float step = 
                target - 
                current;
            if (
                    step > 0 &&
                    step > maxStep 
                ) {
                step = maxStep;
            }
            else if (
                    step < 0 &&
                    step < maxStep 
                ) {
                step = maxStep;
            }
            
            current += step;
        }
        
        /// <summary>
        /// Runs each time the owned node reports a move, and advances every eased value by one
        /// step.
        /// </summary>
        void OnUpdate(
                Node sender
            ) {
            if (followTarget != null) {
                targetPivot = followTarget.WorldTransform.Translation;
            }            
            Vector3
                pivotDelta = targetPivot - pivot;
            // Scales the gap by panSpeed so the pivot covers that fraction of the distance to its
            // target.
            pivotDelta *= panSpeed;
            if (pivotDelta.X != 0 || pivotDelta.Y != 0 || pivotDelta.Z != 0) {
                pivot += pivotDelta;
            }
            float distanceDelta = targetDistance - distance;
            Approach(ref distance, targetDistance, distanceDelta * distanceSmoothing);
            Approach(ref zoom, targetZoom, (targetZoom - zoom) * zoomSmoothing);
            // Resets a non-finite rotation before it feeds into the slerp.
            if (!FiniteChecks.IsFinite(rotation)) {
                rotation = Quaternion.Identity;
            }
            transform = Matrix.Identity;
            // A snap sets rotation and targetRotation together, so the slerp below leaves the
            // rotation unchanged. Otherwise targetRotation is rebuilt only when a target setter
            // flagged it. Concatenate applies the pitch about X first, then the heading about Y.
            if (snapRotation) {
                snapRotation = false;
                targetRotationDirty = false;
                Quaternion
                    headingRotation = Quaternion.CreateFromAxisAngle(new Vector3(0, 1, 0), heading),
                    pitchRotation = Quaternion.CreateFromAxisAngle(new Vector3(1, 0, 0), pitch);
                Quaternion.Concatenate(ref pitchRotation, ref headingRotation, out rotation);
                targetRotation = rotation;
            }
            else if (targetRotationDirty) {
                targetRotationDirty = false;
                Quaternion
                    headingRotation = Quaternion.CreateFromAxisAngle(new Vector3(0, 1, 0), targetHeading),
                    pitchRotation = Quaternion.CreateFromAxisAngle(new Vector3(1, 0, 0), targetPitch);
                Quaternion.Concatenate(ref pitchRotation, ref headingRotation, out targetRotation);
            }
            Guard.Assert(FiniteChecks.IsFinite(
                    targetRotation
                ));
            // Each update covers 10% of the remaining angle, so the turn slows as it nears the
            // target.
            rotation = Quaternion.Slerp(
                    rotation, 
                    targetRotation, 
                    0.1f
                );
            if (!FiniteChecks.IsFinite(rotation)) {
                rotation = Quaternion.Identity;
            }
            Vector3 sampleAxis; float sampleAngle; AxisAngleHelper.ToAxisAngle(ref rotation, out sampleAxis, out sampleAngle);
            double 
                roundedAngle = Math.Round(sampleAngle, 5);
            Matrix 
                rotationMatrix = Matrix.CreateFromQuaternion(rotation);
            Matrix.Multiply(ref transform, ref rotationMatrix, out transform);
            // The offset points along local +Y at the current distance. Rotating it by transform
            // (TransformNormal ignores translation) and adding the pivot gives the camera
            // position, which is then stored as the transform's translation.
            Vector3
                offset = new Vector3(0, distance, 0),
                rotatedOffset;
            Vector3.TransformNormal(ref offset, ref transform, out rotatedOffset);
            position = 
                pivot + 
                rotatedOffset;
            transform.Translation = position;
            Guard.Assert(FiniteChecks.IsFinite(transform));
            
            // Yaw does not enter the transform built above; easing it here only marks the camera
            // dirty for the next UpdateViewport.
            SmoothYaw();
        }
        
        void OnRender(
                Node sender
            ) {
        }
        
        /// <summary>
        /// Closes yawSmoothing of the remaining gap on each call: yaw 100 moving toward 340 at 0.1
        /// becomes 124. Any nonzero gap marks the camera dirty, so the next UpdateViewport notifies
        /// subscribers.
        /// </summary>
        protected void SmoothYaw() {
            float
                delta = targetYaw - GetYaw();
            if (delta == 0) {
                return;
            }
            yaw += delta * yawSmoothing;
            
            MarkDirty();
        }
        
        /// <summary>
        /// Passes this camera to every handler added through AddUpdated; does nothing when none are
        /// registered.
        /// </summary>
        protected void RaiseUpdated() {
            if (updated != null) {
                updated.Invoke(this);
            }
        }
    }
}
