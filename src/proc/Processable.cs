using UnityEngine;

namespace proc
{
	/// <summary>
	/// An animation of one object that a Processor steps until it is finished.
	/// </summary>
	public interface Processable
	{
		GameObject Object { get; }
		bool Finished { get; }
		void update(float dt);
		void instant();
	}
}
