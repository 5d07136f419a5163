using System;
using System.Collections.Generic;
using System.Linq;

// Runs one current state, a plan of the states that follow it and a history of the past ones.
// Every entered state passes through specify; an empty plan falls back to a new state of the
// initial state's type. A state with a duration is done when its time runs out.
public class StateMachine<T> where T : State
{
	private readonly Type _defaultType;
	private readonly Action<T> _onEnter;
	private readonly Action<T> _onUpdate;
	private readonly Action<T> _onLeave;
	private readonly Func<T, T> _specify;
	private readonly List<T> _plan = new List<T>();
	private readonly List<T> _history = new List<T>();
	private bool _entered;

	public T current { get; private set; }

	// past states, most recent first, without the current one
	public IEnumerable<T> xhistory
	{
		get { return _history; }
	}

	public string planStr
	{
		get { return string.Join(", ", _plan.Select(s => s.GetType().Name).ToArray()); }
	}

	public string historyStr
	{
		get { return string.Join(", ", _history.Take(10).Select(s => s.GetType().Name).ToArray()); }
	}

	public StateMachine(T initial, Action<T> onEnter, Action<T> onUpdate, Action<T> onLeave, Func<T, T> specify)
	{
		_defaultType = initial.GetType();
		_onEnter = onEnter;
		_onUpdate = onUpdate;
		_onLeave = onLeave;
		_specify = specify;
		// The first state is entered on the first Update, once its owner has finished building.
		current = _specify(initial);
		current.startTime = UnityEngine.Time.time;
	}

	public void Update()
	{
		if (!_entered)
		{
			Enter(current);
		}

		T updated = current;
		_onUpdate(updated);

		if (updated == current && current.duration > 0 && current.time >= current.duration)
		{
			Done();
		}
	}

	public void Done()
	{
		Leave();
		T next;
		if (_plan.Count > 0)
		{
			next = _plan[0];
			_plan.RemoveAt(0);
		}
		else
		{
			next = (T)Activator.CreateInstance(_defaultType);
		}
		Enter(next);
	}

	public void Change(params T[] states)
	{
		_plan.Clear();
		_plan.AddRange(states.Skip(1));
		Leave();
		Enter(states[0]);
	}

	public void Plan(T state)
	{
		_plan.Add(state);
	}

	public void Plan(params T[] states)
	{
		_plan.AddRange(states);
	}

	// The current state is put back at the head of the plan, marked as interrupted, and resumes
	// with the time it had left once the interrupting state is done.
	public void Interrupt(T state)
	{
		T old = current;
		Leave();
		old.interrupted = true;
		old.startTime = UnityEngine.Time.time - old.startTime;
		_plan.Insert(0, old);
		Enter(state);
	}

	private void Leave()
	{
		if (_entered)
		{
			_onLeave(current);
		}
		_history.Insert(0, current);
	}

	private void Enter(T state)
	{
		T specified = _specify(state);
		// an interrupted state keeps its elapsed time in startTime until it resumes
		specified.startTime = specified.interrupted ? UnityEngine.Time.time - specified.startTime : UnityEngine.Time.time;
		current = specified;
		_entered = true;
		_onEnter(specified);
	}
}
