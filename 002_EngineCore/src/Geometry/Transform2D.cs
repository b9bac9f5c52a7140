/*
 * Transform2D keeps a 2D pose in an AffineMatrix, where the offset entries hold the position and
 * the first row holds the direction. Per-step motion is kept separately as an Offset translation
 * and an Angle rotation, and Advance damps both and applies them to the matrix. Being a struct,
 * any mutating call on a copy, such as one read from a list indexer, leaves the original
 * unchanged.
 */
namespace Geometry {
public struct Transform2D
    {
        public AffineMatrix Matrix;
        public Microsoft.Xna.Framework.Vector2 Offset;
        public float Angle;
        public Transform2D(Microsoft.Xna.Framework.Vector2 position) {
            // Uses the entries 1,0,0,1 with the position as the offset, so the direction reads
            // back as (1,0).
            this.Matrix = new AffineMatrix(1, 0, 0, 1, position.X, position.Y);
            this.Angle = ((float)(0));
            this.Offset = new Microsoft.Xna.Framework.Vector2(0, 0);
        }
        public Transform2D(ref Microsoft.Xna.Framework.Vector2 position, ref Microsoft.Xna.Framework.Vector2 direction) {
            // The direction fills the first two entries and its perpendicular (-Y, X) the next
            // two; e.g. direction (0,1) gives 0,1,-1,0.
            this.Matrix = new AffineMatrix(direction.X, direction.Y, -direction.Y, direction.X, position.X, position.Y);
            this.Angle = ((float)(0));
            this.Offset = new Microsoft.Xna.Framework.Vector2(0, 0);
        }
        public Transform2D(Microsoft.Xna.Framework.Vector2 position, Microsoft.Xna.Framework.Vector2 direction) {
            this.Matrix = new AffineMatrix(direction.X, direction.Y, -direction.Y, direction.X, position.X, position.Y);
            this.Angle = ((float)(0));
            this.Offset = new Microsoft.Xna.Framework.Vector2(0, 0);
        }
        public Transform2D(Microsoft.Xna.Framework.Vector2 position, Microsoft.Xna.Framework.Vector2 direction, Microsoft.Xna.Framework.Vector2 offset) {
            this.Matrix = new AffineMatrix(direction.X, direction.Y, -direction.Y, direction.X, position.X, position.Y);
            this.Angle = ((float)(0));
            this.Offset = offset;
        }
        public Transform2D(Microsoft.Xna.Framework.Vector2 position, Microsoft.Xna.Framework.Vector2 direction, Microsoft.Xna.Framework.Vector2 offset, float angle) {
            this.Matrix = new AffineMatrix(direction.X, direction.Y, -direction.Y, direction.X, position.X, position.Y);
            this.Angle = angle;
            this.Offset = offset;
        }
        
        public AffineMatrix GetMatrix() {
            return this.Matrix;
        }
        public void SetMatrix(AffineMatrix matrix) {
            this.Matrix = matrix;
        }
        public void Translate(Microsoft.Xna.Framework.Vector2 delta) {
            this.Matrix.Translate(delta.X, delta.Y);
        }
        /// <summary>
        /// Reads the position back from the matrix offset, the same entries that SetPosition
        /// writes.
        /// </summary>
        public Microsoft.Xna.Framework.Vector2 GetPosition() {
            return new Microsoft.Xna.Framework.Vector2(this.Matrix.OffsetX, this.Matrix.OffsetY);
        }
        /// <summary>
        /// Returns the first row as stored, without normalizing it.
        /// </summary>
        public Microsoft.Xna.Framework.Vector2 GetDirection() {
            return new Microsoft.Xna.Framework.Vector2(this.Matrix.M11, this.Matrix.M12);
        }
        /// <summary>
        /// Changes only the offset entries, so the orientation is kept.
        /// </summary>
        public void SetPosition(Microsoft.Xna.Framework.Vector2 position) {
            this.Matrix.OffsetX = position.X;
            this.Matrix.OffsetY = position.Y;
        }
        /// <summary>
        /// Each call scales the stored offset and moves by the scaled amount; e.g. offset (2,0)
        /// with damping 0.5 translates by (1,0) and stores (1,0), and the next call moves by
        /// (0.5,0).
        /// </summary>
        public void Advance(float linearDamping, float angularDamping) {
            float dx = this.Offset.X * linearDamping;
            float dy = this.Offset.Y * linearDamping;
            // When both squares are zero, including squares that underflow and NaN components
            // (which fail the comparison), the offset snaps to exactly zero instead of decaying
            // forever.
            if (dx * dx > 0 || dy * dy > 0) {
                this.Matrix.Translate(dx, dy);
                this.Offset.X = dx;
                this.Offset.Y = dy;
            }else {
                this.Offset.X = 0;
                this.Offset.Y = 0;
            }
            // The angle decays the same way, with the damped angle applied as this step's
            // rotation.
            this.Angle *= angularDamping;
            if (this.Angle * this.Angle > 0) {
                this.Matrix.Rotate(this.Angle);
            }else {
                this.Angle = ((float)(0));
            }
        }
        /// <summary>
        /// Clears only the pending motion; the matrix, and so the pose, is left unchanged.
        /// </summary>
        public void Reset() {
            this.Offset.X = this.Offset.Y = ((float)(0));
            this.Angle = ((float)(0));
        }
    }
}
