using System;

using System.Threading;

namespace Ixrero.Threading
{
	/// <summary>
	/// A Thread-safe queue class that does not enforce locking (Lock-Free)
	/// when its safe.
	/// </summary>
	/// <remarks>Uses a compare-and-swap technique</remarks>
	public class LFQueue<T>
	{
		// This queue is intended to be used for multi-threaded reading
		// and writing.
		//
		// The queue is thread-safe and implemented using a LOCK-FREE
		// mechanism (note: no locking is applied). Reads and Writes can
		// access the queue totally independantly.

		class Node 
		{
			/// <summary>
			/// The head always points at a sentinel node made by this constructor. Its data is
			/// never returned; callers only see the data of the node after it.
			/// </summary>
			public Node() : this(default(T)){}
			public Node(T value) 
			{
				m_data = value;
			}

			public T m_data;
			public Node m_next;

			public void Reset() 
			{
				m_data = default(T);
				m_next = null;
			}
			public static bool CAS(ref Node location, Node newValue, Node comparand) 
			{
				// Returns true only when the swap happened, meaning location still held comparand
				// at that moment.
				return (object)comparand == Interlocked.CompareExchange(ref location, newValue, comparand);
			}

			/// <summary>
			/// Drops the payload reference held by a node that has become the new sentinel, so it
			/// can be collected. Value-type data is left as it is.
			/// </summary>
			internal void ClearIfClass() 
			{
				if(!typeof(T).IsValueType)
					m_data = default(T);
			}
		}

		Node m_head;
		Node m_tail;
		int m_count;

		/// <summary>
		/// Count is changed separately from the link updates, so under concurrent use it can
		/// briefly differ from the number of reachable items.
		/// </summary>
		public int Count { get { return m_count; } }

		/// <summary>
		/// Head equal to tail means only the sentinel is left.
		/// </summary>
		public bool IsEmpty { get { return m_head.Equals(m_tail); } }

		public LFQueue()
		{
			m_head = new Node();
			m_tail = m_head;
            m_count = 0;
		}
		
		public void Enqueue(T item)
		{
			Node newNode = new Node(item);
			bool success;
			do
			{
				// The tail swing runs whether or not this thread's append won. A thread that finds
				// the tail lagging moves it on before retrying.
				Node local_tail = m_tail;

				// APPEND TO TAIL IF NEXT IS NULL!

				// make sure we're about to append to the end of the list
				success = Node.CAS(ref local_tail.m_next, newNode, null);
				
				// we cant guarantee that m_tail is, in fact, the tail of the list
				// because of the manner we insert new items. therefore, we compare
				// with the original value
				Node.CAS(ref m_tail, local_tail.m_next, local_tail);
			}while(!success); // repeat above until we append to the end
			// Counted only after the node is linked in.
			Interlocked.Increment(ref m_count);
		}




		/// <summary>
		/// The node after the old head becomes the new sentinel, and its data is what is returned.
		/// </summary>
		public bool Dequeue(out T item)
		{
			Node item_node = null;
			do // while !success - repeat until dequeued or queue is empty
			{
				item_node = m_head;
				if(item_node == m_tail) // empty/singular queue!
				{
					item = default(T);
					return false;
				}
            } while (!Node.CAS(ref m_head, item_node.m_next, item_node));
            // dequeue the first item after item_node (in the event we get into a huge queue)
            Interlocked.Decrement(ref m_count);
			// item_node.m_next is now the head sentinel, so its data is read here and then
			// cleared.
			item = item_node.m_next.m_data;
            // release some memory if we can
			item_node.m_next.ClearIfClass();
			return true;
        }

        /// <summary>
        /// Reads the front item without removing it. The CAS with equal new and old values only
        /// tests that the head did not move in the meantime.
        /// </summary>
        public bool Peek(out T item)
        {
            Node item_node = m_head;
            if (item_node == m_tail) // empty/singular queue!
            {
                item = default(T);
                return false;
            }
            item = item_node.m_next.m_data;
            if (!Node.CAS(ref m_head, item_node, item_node)) // the head moved on: a Dequeue may have cleared that item
                return Peek(out item);
            return true;
        }

		/// <summary>
		/// Drains through Dequeue so the count is decremented for each item removed.
		/// </summary>
		public void Clear()
		{
			T temp;
            while (Dequeue(out temp)) { }
        }
	}
}
