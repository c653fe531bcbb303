/*
 * Computes a*sin(w*t) plus a start value, with amplitude and frequency given as functions of time
 * or as constants, and also gives its integral and derivative.
 */
using System;

namespace Windows_Game_2010_01_23
{
	public class SineFunction : Function
	{
		private IFunction mAmplitude;
		private IFunction mFrequency;
		public SineFunction(float amplitude, float frequency, float startValue)
			: this(new ConstantFunction(amplitude), new ConstantFunction(frequency), startValue) { }
		public SineFunction(IFunction amplitude, IFunction frequency, float startValue)
			: base(startValue)
		{
			mAmplitude = amplitude;
			mFrequency = frequency;
		}
		public override float GetValue(float time)
		{
			float t = time;
			float a = mAmplitude.GetValue(time);
			float w = mFrequency.GetValue(time);
			return a * (float)Math.Sin(t * w) + mStartValue;
		}
		public override float GetIntegral(float time)
		{
			float t = time;
			float a = mAmplitude.GetValue(time);
			float w = mFrequency.GetValue(time);
			// This antiderivative holds only while a and w stay constant. It adds no constant, so
			// a=2, w=1 at t=0 gives -2.
			return -a / w * (float)Math.Cos(t * w) + mStartValue * t;
		}
		public override float GetTangent(float time)
		{
			float t = time;
			float a = mAmplitude.GetValue(time);
			float w = mFrequency.GetValue(time);
			// The derivative treats a and w as constant, so a=2 and w=3 at t=0 give 6, and the
			// start value drops out.
			return a * w * (float)Math.Cos(t * w);
		}
	}
}
