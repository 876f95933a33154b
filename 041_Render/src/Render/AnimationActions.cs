/*
 * Plays block-based animations in an Eyeshot viewport layout and keeps an animation-controls view
 * model in step with them. Viewport timer ticks arrive while the action is enabled; the frame is
 * looped back past the known maximum and, when playing, reported at most once per 150 ms through
 * CurrentFrameChanged. View-model property changes drive the reverse direction: play/pause, speed
 * and scrubbing stop and restart the viewport animation. The block reference classes below
 * implement per-frame motion: a path position clamped to the last frame, an optional Euler or
 * quaternion rotation, or a free-running rotation.
 */
using devDept.Eyeshot;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using System.Linq;
using System.Xml.Schema;

namespace Render
{
	/// manages all animation actions
	/// raises events (CurrentFrameChanged, MaxFrameChanged) when the current frame or the max frame of the animation changes
	public sealed class ViewportAnimationAction : ViewportLayoutAction
	{
		/// <summary>
		/// Handler signature shared by the three events; value is a frame number, a frame count, or
		/// 0 for a restart.
		/// </summary>
		public delegate void AnimationEvent(object sender, int value);
		public event AnimationEvent CurrentFrameChanged;
		public event AnimationEvent MaxFrameChanged;
		public event AnimationEvent RestartAnimation;

		/// <summary>
		/// Blocks and their references are kept in matching lists so ResetAnimation can remove both
		/// from the layout.
		/// </summary>
		private List<Block> _animationBlocks { get; set; } = new List<Block>();
		private List<BlockReference> _animationBlockEntities { get; set; } = new List<BlockReference>();

		/// <summary>
		/// Only while this is true are timer ticks turned into frame events; set from the view
		/// model's isPlaying.
		/// </summary>
		private bool IsAnimating { get; set; } = false;
		private int _currentAnimationFrame = 0;
		private int _maxAnimationFrame = 0;
		/// <summary>
		/// Throttle clock for frame events; created only by StartAnimation with a positive
		/// interval, so it stays null until playback starts with one.
		/// </summary>
		private Stopwatch  sw;

		/// <summary>
		/// Minimum time between two CurrentFrameChanged events.
		/// </summary>
		private TimeSpan timeSpan= new TimeSpan(0, 0, 0, 0, 150); // 150 milliseconds
		
		public ViewportAnimationAction(ViewportLayoutActionList parent_list) : base(parent_list) { }

		protected override void _on_disabled()
		{
			viewport_layout.AnimationTimerTick -= _animation_timer_tick;
		}

		protected override void _on_enabled()
		{
			viewport_layout.AnimationTimerTick += _animation_timer_tick;
		}

		/// <summary>
		/// Each tick stores the new frame number and raises CurrentFrameChanged only if the
		/// stopwatch has run past timeSpan. For example, ticks at 0, 60, 120 and 180 ms after the
		/// start report just the 180 ms one, then the clock restarts. A null stopwatch makes the
		/// lifted comparison false, so nothing is reported.
		/// </summary>
		private void _animation_timer_tick(object sender, int frameNumber)
		{
			if (!enabled)
				return;

			// once the max frame is passed, the animation starts again from the first frame
			if (_maxAnimationFrame > 0 && frameNumber > _maxAnimationFrame)
				viewport_layout.AnimationFrameNumber = 0;
			
			if (IsAnimating)
			{
				if(_currentAnimationFrame != frameNumber)
				{
					_currentAnimationFrame = frameNumber;

					// Restarting the stopwatch after each report measures the next 150 ms from
					// this event, not from the last tick.
					if (sw?.Elapsed > timeSpan)
					{
						CurrentFrameChanged?.Invoke(this, frameNumber);
						sw.Reset();
						sw.Start();
					}

				}

			}
		}

		/// <summary>
		/// Raises MaxFrameChanged only when the value really changes, so repeated calls with the
		/// same count stay silent.
		/// </summary>
		public void SetMaxAnimationFrame(int value)
		{
			if(_maxAnimationFrame != value)
			{
				_maxAnimationFrame = value;
				MaxFrameChanged?.Invoke(this, value);
			}

		}

		// sets up listener to the "is play" event
		public void AnimationControlVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Events from any other sender type are ignored.
			AnimationControlsViewModel animVM = sender as AnimationControlsViewModel;
			if (animVM == null)
				return;


			if (e.PropertyName == nameof(AnimationControlsViewModel.isPlaying))
			{

				// The frame is read before stopping and written back afterwards, so the restart
				// continues from the frame that was on screen.
				var previousAnimationFrame = viewport_layout.AnimationFrameNumber;

				StopAnimation();
				IsAnimating = animVM.isPlaying;

				viewport_layout.AnimationFrameNumber = previousAnimationFrame;
				// Playing restarts with the view model's interval, which also creates a fresh
				// stopwatch; pausing restarts with interval 0 and IsAnimating false, so ticks are
				// ignored.
				if (IsAnimating)
					StartAnimation(animVM.getAnimationInvertal());
				else
					StartAnimation();
			}
			if (e.PropertyName == nameof(AnimationControlsViewModel.speedValue))
			{
				// A speed change while paused is ignored; the new interval is used at the next
				// play.
				if (animVM.isPlaying)
					StartAnimation(animVM.getAnimationInvertal());
			}
			if (e.PropertyName == nameof(AnimationControlsViewModel.currentTimeValue))
			{
				// Scrubbing only moves the shown frame while paused; during playback the timer
				// owns the frame.
				if (!animVM.isPlaying)
					SetAndShowCurrentFrame(animVM.currentFrameValue);
			}
		}
		
		// sets and shows the given frame of the animation, without starting it
		public void SetAndShowCurrentFrame(int frame)
		{
			// Stop, set, restart with the default interval 0, which leaves any existing stopwatch
			// untouched.
			StopAnimation();
			viewport_layout.AnimationFrameNumber = frame;
			StartAnimation();
		}


		/// <summary>
		/// Wires both directions between this action and the view model; calling it twice with the
		/// same model subscribes every handler twice.
		/// </summary>
		public void SetupAnimationListener(AnimationControlsViewModel vm)
		{
			vm.PropertyChanged += AnimationControlVM_PropertyChanged;
			CurrentFrameChanged += vm.CurrentAnimationFrameChanged;
			MaxFrameChanged += vm.MaxAnimationFrameChanged;
			RestartAnimation += vm.RestartAnimation;

		}

		/// <summary>
		/// Undoes SetupAnimationListener for the same view model.
		/// </summary>
		public void DisconnectAnimationListener(AnimationControlsViewModel vm)
		{
			vm.PropertyChanged -= AnimationControlVM_PropertyChanged;
			MaxFrameChanged -= vm.MaxAnimationFrameChanged;
			CurrentFrameChanged -= vm.CurrentAnimationFrameChanged;
			RestartAnimation -= vm.RestartAnimation;
		}
		
		
		
		/// Add a block to animate. Updates the current max animation frame accordingly
		public void AddAnimationBlock(List<devDept.Eyeshot.Entities.Entity> entsToAnimate, BlockReference animationBlock, string referenceName)
		{
			// Instantiate the block. Name will be used as reference. 
			// Important: All blocks having the same name would be the same, no matter how different they are. That's why am using referenceName to make it unique
			// Passed block reference behaviour can be customized in the Animate and MoveTo methods.
			
			Block block1 = new Block(referenceName);
			// Add some geometry to the block
			block1.Entities.AddRange(entsToAnimate);
			// The block and the reference are added to the tracking lists before the layout, so
			// whatever got registered is still removed by ResetAnimation. Any exception here is
			// caught and ignored.
			try
			{
				_animationBlocks.Add(block1);

				// Setting BlockName ties the reference to the block registered below under the
				// same name.
				animationBlock.BlockName = referenceName;

				_animationBlockEntities.Add(animationBlock);

				viewport_layout.Blocks.Add(block1);
				viewport_layout.Entities.Add(animationBlock);

				// Only LORRAVIAAnimationBlock reports a frame count; the max only grows, so the
				// longest path sets the loop length.
				if (animationBlock is LORRAVIAAnimationBlock)
					SetMaxAnimationFrame(Math.Max(_maxAnimationFrame, (animationBlock as LORRAVIAAnimationBlock).GetMaxFrameCount()));
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Stops playback, removes every tracked block and reference from the layout, clears both
		/// lists and raises RestartAnimation with 0. Removal errors are caught per item, so one
		/// failure does not stop the rest.
		/// </summary>
		public void ResetAnimation()
		{

			StopAnimation();
			foreach (var block in _animationBlocks)
			{
				try { viewport_layout.Blocks.Remove(block);} catch (Exception) { }
			}

			foreach (var blockEnt in _animationBlockEntities)
			{
				try
				{
					viewport_layout.Entities.Remove(blockEnt);
				}
				catch (Exception)
				{}
			}
			_animationBlocks.Clear();
			_animationBlockEntities.Clear();
			_maxAnimationFrame = int.MinValue;

			RestartAnimation?.Invoke(this, 0);

		}

		public void StopAnimation()
		{
			viewport_layout.StopAnimation();
			sw?.Stop();
		}
		
		/// <summary>
		/// A positive interval starts a new stopwatch for the frame-event throttle before the
		/// viewport starts its timer.
		/// </summary>
		public void StartAnimation(int interval = 0)
		{
			if(interval > 0)
			{
				sw = new Stopwatch();
				sw.Start();
			}
			
			viewport_layout.StartAnimation(interval);
		}

		/// <summary>
		/// Each viewport is fitted to the same entities, then the layout is redrawn once.
		/// </summary>
		public void ZoomFitEntities(List<devDept.Eyeshot.Entities.Entity> listZoomEntities)
		{
			foreach (Viewport viewport in viewport_layout.Viewports)
			{
				viewport.ZoomFit(listZoomEntities);
			}

			viewport_layout.Refresh();
		}
		
	}//class ViewportAnimationAction





	
	/// <summary>
	/// Base for block references whose motion is driven by a frame index; subclasses set
	/// totalFrames and report it through GetMaxFrameCount.
	/// </summary>
	public abstract class LORRAVIAAnimationBlock : BlockReference
	{
		protected int totalFrames;
		protected int currentFrame;
		public LORRAVIAAnimationBlock(string blockName) : base(blockName) {}
		public LORRAVIAAnimationBlock(double x, double y, double z, string blockName, double sx, double sy, double sz, double degRot) : base(x, y, z, blockName, sx, sy, sz, degRot) {}
		public abstract int GetMaxFrameCount();
		/// <summary>
		/// Frames past the end are held on the last one: with totalFrames 10, frame 12 gives
		/// currentFrame 9.
		/// </summary>
		protected override void Animate(int frameNumber)
		{
			if (frameNumber < totalFrames)
			{
				currentFrame = frameNumber;
			}
			else
			{
				currentFrame = totalFrames - 1;
			}
		}
	}

	/// <summary>
	/// Rotates its block by angles in degrees that grow by diff_ on every Animate call; the frame
	/// number itself is not used, so speed depends on how often Animate runs.
	/// </summary>
	public class Rotating : BlockReference
	{
		Point3D alpha_;
		Point3D diff_;

		public Transformation customTransform { get; private set; }

		public Rotating(string blockName, Point3D alpha, Point3D diff) : base( 0, 0, 0, blockName, 1, 1, 1, 0)
		{
			alpha_ = alpha;
			diff_ = diff;
		}

		protected override void Animate(int frameNumber) => alpha_ += diff_;
		
		public override void MoveTo(DrawParams data)
		{
			base.MoveTo(data);

			// The rotation about X, then Y, then Z, built from the current angles, is applied on
			// top of the base placement.
			customTransform = new Rotation(Utility.DegToRad(alpha_.X),
											   new devDept.Geometry.Vector3D(1, 0, 0)) * 
								  new Rotation(Utility.DegToRad(alpha_.Y),
											   new devDept.Geometry.Vector3D(0, 1, 0)) *
								  new Rotation(Utility.DegToRad(alpha_.Z),
											   new devDept.Geometry.Vector3D(0, 0, 1));

			data.RenderContext.MultMatrixModelView(customTransform);
		}


		/// <summary>
		/// Always reported as visible, so the block is never culled when its animated position
		/// differs from its static bounds.
		/// </summary>
		public override bool IsInFrustum(FrustumParams data, Point3D center, double radius) => true;
	}

	/// <summary>
	/// Moves its block to the path point of the current frame; the path length is the frame count.
	/// </summary>
	public class MovementAlongPath : LORRAVIAAnimationBlock
	{
		protected Point3D location;
		protected List<Point3D> path_;

		private Transformation customTransform;
		
		public override int GetMaxFrameCount() { return totalFrames; }
		
		public MovementAlongPath(string blockName, List<Point3D> path) : base(0, 0, 0, blockName, 1, 1, 1, 0)
		{
			if (path == null)
				return;
			
			totalFrames = path.Count;
			path_ = path;
		}

		/// <summary>
		/// The base call clamps the frame first, so the path index stays below path_.Count.
		/// </summary>
		protected override void Animate(int frameNumber)
		{
			base.Animate(frameNumber);
			location = path_[currentFrame];
		}

		public override void MoveTo(DrawParams data)
		{
			base.MoveTo(data);
			CustomMoveTo(data);
		}
		
		/// <summary>
		/// Virtual so subclasses can add rotation to the translation; does nothing until Animate
		/// has set a location.
		/// </summary>
		public virtual void CustomMoveTo(DrawParams data)
		{
			if (location == null)
				return;
			
			customTransform = new Translation(location.X, location.Y, location.Z);

			data.RenderContext.MultMatrixModelView(customTransform);



		}


		public override bool IsInFrustum(FrustumParams data, Point3D center, double radius) => true;

	}

	/// <summary>
	/// Adds a per-frame Euler rotation in degrees; the rotations list is indexed with the same
	/// clamped frame, so it needs at least as many entries as the path.
	/// </summary>
	public class MovementAlongPathWithRotation : MovementAlongPath
	{
		Point3D alpha;
		List<Point3D> rotations_;

		private Transformation customTransform;
		
		public MovementAlongPathWithRotation(string blockName, List<Point3D> path, List<Point3D> rotations) : base( blockName, path)
		{
			if (path == null || rotations == null)
				return;
			
			totalFrames = path.Count;
			rotations_ = rotations;
			path_ = path;
		}

		protected override void Animate(int frameNumber)
		{
			base.Animate(frameNumber);
			alpha = rotations_[currentFrame];
		}

		public override void CustomMoveTo(DrawParams data)
		{
			if (location == null || alpha == null)
				return;
			
			// Translation is applied last to the model, after rotations about Z, then X, then Y
			// around the block origin.
			customTransform = new Translation(location.X, location.Y, location.Z) *
							  new Rotation(Utility.DegToRad(alpha.Y),
						                   new Vector3D(0, 1, 0)) *
			 				  new Rotation(Utility.DegToRad(alpha.X),
							               new Vector3D(1, 0, 0)) *
							  new Rotation(Utility.DegToRad(alpha.Z),
										   new Vector3D(0, 0, 1));

			data.RenderContext.MultMatrixModelView(customTransform);


		}

		public override bool IsInFrustum(FrustumParams data, Point3D center, double radius) => true;
	}

	/// <summary>
	/// Adds a per-frame quaternion rotation; its matrix is computed once in Animate and reused for
	/// each draw.
	/// </summary>
	public class MovementAlongPathWithQuaternionRotation : MovementAlongPath
	{
		Quaternion q_;
		List<Quaternion> rotations_;
		double[,] rotMatrix;

		private Transformation customTransform;

		public MovementAlongPathWithQuaternionRotation(string blockName, List<Point3D> path, List<Quaternion> rotations) : base(blockName, path)
		{
			if (path == null || rotations == null)
				return;
			
			totalFrames = path.Count;
			rotations_ = rotations;
			path_ = path;
		}

		protected override void Animate(int frameNumber)
		{
			base.Animate(frameNumber);
			q_ = rotations_[currentFrame];
			q_.ToMatrix(out rotMatrix);
		}

		public override void CustomMoveTo(DrawParams data)
		{
			if (location == null || q_ == null )
				return;
			
			// Translation combined with the cached rotation matrix from the current frame's
			// quaternion.
			customTransform = new Translation(location.X, location.Y, location.Z) * new Transformation(rotMatrix);
			
			data.RenderContext.MultMatrixModelView(customTransform);
		}

		public override bool IsInFrustum(FrustumParams data, Point3D center, double radius) => true;
	}
}
