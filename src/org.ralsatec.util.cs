/*
 * Support types: a comparer ordering Permission objects by ezid, a keyed tree with pre-order
 * traversal, and a timer that signals an event at growing intervals. The tree keeps children in
 * SortedLists under a sentinel root keyed "(root)"; lookups search depth-first from that root, and
 * a shared cursor field drives GetFirst/GetNext iteration. EventTimer runs its own thread that
 * sleeps, sets an AutoResetEvent and lengthens the delay by half each round up to a cap, until
 * Dispose stops it.
 */
using System;
using System.Collections;


namespace RalsaTec {
/// <summary>
/// Casts both arguments to Permission, so sorting a list holding any other element type throws
/// InvalidCastException; the order follows ezid's CompareTo.
/// </summary>
public class cmpRights : IComparer {
    public int Compare(Object x, Object y) {
      Permission a = (Permission)x;
      Permission b = (Permission)y;
      return a.ezid.CompareTo(b.ezid);
    }
  }


public class TreeNode {
  public string key;
  public object data;
  public TreeNode parent;
  /// <summary>
  /// Null until the first child is added; kept sorted by key, so traversal visits siblings in key
  /// order.
  /// </summary>
  public SortedList children;

  public TreeNode() {
    key = null; data = null; parent = null; children = null;
  }
}

public class Tree {
  private TreeNode root;
  private TreeNode current;
  /// <summary>
  /// Counts nodes added below the root, not the root itself.
  /// </summary>
  private int nodecount;

  public Tree() {
    root = new TreeNode();
    root.key = "(root)";
    current = null;
    nodecount = 0;
    root.children = new SortedList();
  }
  /// <summary>
  /// Returns 0 on success and -1 for a null key or data or an unknown parent; a null parentkey adds
  /// at top level, and a sibling with the same key makes SortedList.Add throw ArgumentException.
  /// </summary>
  public int Add(string parentkey, string key, object data) {
    if(key == null || data == null) return -1;
    TreeNode node = new TreeNode();
    node.key = key;
    node.data= data;

    if(parentkey == null) {
      node.parent = root;
      root.children.Add(key, node);
      nodecount++;
      return 0;
    }

    // GetNode returns the first depth-first match, so keys are expected to be unique across the
    // whole tree, not just among siblings.
    TreeNode parentnode = GetNode(root, parentkey);
    if(parentnode == null) return -1;
    
    node.parent = parentnode;

    
    if(parentnode.children == null) parentnode.children = new SortedList();
    parentnode.children.Add(key, node);
    nodecount++;
    return 0;
  }

  /// <summary>
  /// Attaches every entry whose parent key equals parentnode's key, then recurses into it, so
  /// entries may appear in any order in the arrays.
  /// </summary>
  private void AddChildrenFromLists(TreeNode parentnode, string [] parentkey, string [] key, object []data) {
    for(int i = 0 ; i < key.Length ; i++) {
      // An entry naming itself as parent ends this level's scan; otherwise it would keep matching
      // its own new node and recurse without end.
      if(parentkey[i] == key[i]) return;
      if(parentnode.key == parentkey[i]) {
	TreeNode node = new TreeNode();
	node.key = key[i];
	node.data= data[i];
	node.parent = parentnode;
	if(parentnode.children == null) parentnode.children = new SortedList();
	parentnode.children.Add(key[i], node);
	nodecount++;
	AddChildrenFromLists(node, parentkey, key, data);
      }
    }
  }

  /// <summary>
  /// Parallel arrays of equal length, one entry per node; only entries reachable from a "(root)"
  /// parent are added and the rest are skipped, and null or mismatched arrays return -1.
  /// </summary>
  public int Add(string []parentkey, string[] key, object []data) {
    if(key == null || data == null || parentkey == null) return -1;
    if(key.Length != data.Length || key.Length != parentkey.Length) return -1;
    for(int i = 0 ; i < key.Length ; i++) {
      if(parentkey[i] == "(root)") {
	TreeNode node = new TreeNode();
	node.key = key[i];
	node.data= data[i];
	node.parent = root;
	root.children.Add(key[i], node);
	nodecount++;
	AddChildrenFromLists(node, parentkey, key, data);
      }
    }
    return 0;
  }

    public int Childcount(TreeNode node) {
      // Counts the node itself plus all descendants, so a null node or a leaf gives 1 and a node
      // with two leaf children gives 3.
      int cnt = 1;

      if (node == null || node.children == null)
	return cnt;

      for (int i = 0 ; i < node.children.Count ; i++) {
	TreeNode child = (TreeNode)node.children.GetByIndex(i);
	cnt += Childcount(child);
      }
      
      return cnt;
    }

    public int Count() {
      return nodecount;
    }

    public int Childcount(string key) {
      TreeNode node = GetNode(root, key);
      if(node == null) return -1;
      
      // Subtracts the node itself so only descendants count, giving 2 for the example above; an
      // unknown key gives -1.
      return Childcount(node) - 1;
    }

    public TreeNode GetNode(TreeNode node, string key) {
      if (node == null || node.key == null)
	return null;

      if(node.key == key)
	return node;


      if(node.children != null) {
	for (int i = 0 ; i < node.children.Count ; i++) {
	  TreeNode child = (TreeNode)node.children.GetByIndex(i);
	  TreeNode r = GetNode(child, key);
	  if(r != null) return r;
	}
      }

      return null;
    }


    public object Get(string key) {
      TreeNode node = GetNode(root, key);
      if(node == null) return null;
      
      return node.data;
    }
    
    public object GetFirst() {
      TreeNode node = GetFirstNode();
      if(node == null) return null;
      
      return node.data;
    }
    public TreeNode GetFirstNode() {
      if(root.children.Count == 0) return null;

      // Resets the shared cursor to the first top-level node.
      current = (TreeNode)root.children.GetByIndex(0);
      return current;
    }

    public object GetNext() {
      TreeNode node = GetNextNode();
      if(node == null) return null;
      return node.data;
    }

    public object GetNext(string key) {
      TreeNode node = GetNode(root, key);
      if(node == null) return null;
      // Also moves the shared cursor, since GetNextNode(node) assigns current.
      node = GetNextNode(node);
      if(node == null) return null;

      return node.data;
    }

    public TreeNode GetNextNode() {
      // Advances the shared cursor; once it becomes null, the next call starts over from the first
      // node.
      current = GetNextNode(current);
      return current;
    }

    /// <summary>
    /// Pre-order successor: the first child if there is one, else the next sibling of the nearest
    /// ancestor that has one; with A holding A1 and A2, followed by B, the order is A, A1, A2, B.
    /// </summary>
    public TreeNode GetNextNode(TreeNode start) {

      /* If start is null, get first node */
      if(start == null) return GetFirstNode();

      /* If start has children, return first child */
      if(start.children != null && start.children.Count > 0) {
	current = (TreeNode)start.children.GetByIndex(0);
	return current;
      }

      /* Find next node to return */

      string _key = start.key;
      TreeNode _parent = start.parent;

      while(_parent != null) {
	// Stops before the last index because the last sibling has no following sibling; the search
	// then climbs one level.
	for(int i = 0 ; i < _parent.children.Count - 1 ; i++) {
	  if( ((TreeNode)_parent.children.GetByIndex(i)).key == _key) {
	    current = (TreeNode)_parent.children.GetByIndex(i+1);
	    return current;
	  }
	}
	_key = _parent.key;
	_parent = _parent.parent;
      }

      current = null;
      return current;
    }

    /* GetHierarchy: return list of objects starting at top-most
       node. Descending until the node with the given key is
       reached
    */
    public object []GetHierarchy(string key) {
      TreeNode node = GetNode(root, key);
      if(node == null) return null;
      ArrayList list = new ArrayList();
      
      list.Add(node.data);
      // Climbs until the parent is the sentinel root, then reverses the list; for B under A the
      // result is A's data followed by B's.
      while(node.parent.key != "(root)") {
	node = node.parent;
	list.Add(node.data);
      }

      object [] ret = new object[list.Count];

      for (int i = 0 ; i < list.Count ; i++) {
	ret[i] = list[list.Count - i - 1];
      }    
      return ret;
    }

    public int Remove(string key) {
      TreeNode node = GetNode(root, key);
      if(node == null) return -1;
 
      // Subtracts the node and all of its descendants, since the whole subtree leaves with it.
      nodecount -= Childcount(node);
      node.parent.children.Remove(key);

      return 0;
    }

}
/* Utility class to generate events after timeperiod 'delay'. */
public class EventTimer {
  public System.Threading.AutoResetEvent timer;
  /// <summary>
  /// Sleep time in milliseconds before the next signal; it grows after each signal.
  /// </summary>
  private int delay;
  private int maxDelay;
  private System.Threading.Thread waiter;
  private bool killwaiter;

  /* Note: Currently not working properly (multiple events will be
     delayed by up to a factor of 1.5). So use the other constructor
     for now. 
  */
  public EventTimer(int initialDelay) {
    init(initialDelay, Int32.MaxValue);
  }

  public EventTimer(int initialDelay, int maxDelay) {
    init(initialDelay, maxDelay);
  }
  
  private void init(int initalDelay, int maxDelay) {
    this.delay = initalDelay;
    this.maxDelay = maxDelay;
    timer  = new System.Threading.AutoResetEvent(false);
    // New threads are foreground by default, so this one keeps the process running until Dispose
    // ends it.
    waiter  = new System.Threading.Thread(new System.Threading.ThreadStart(this.TimerThread));
    waiter.Name = "wait";
    waiter.Start();
  }

  /// <summary>
  /// A plain method, not an IDisposable implementation, so it has to be called directly.
  /// </summary>
  public void Dispose() {
    killwaiter = true;
    // Interrupt wakes the thread from Sleep with ThreadInterruptedException, which TimerThread
    // catches before exiting; the flag covers a thread that is between sleeps.
    waiter.Interrupt();
    waiter = null;
  }

  private void TimerThread() {
    try {
      while (true) {
	System.Threading.Thread.Sleep(delay);
	if (killwaiter) {
	  waiter = null;
	  return;
	}
	// AutoResetEvent releases one waiter per Set, and Sets made while it is already signaled do
	// not accumulate.
	timer.Set();
	// The delay grows by half, rounded down, up to maxDelay; with 1000 ms and a cap of 2000, the
	// sleeps are 1000, 1500, 2000, 2000 ms.
	delay = System.Math.Min((delay * 3) / 2, maxDelay);
      }
    } catch (System.Threading.ThreadInterruptedException) {
      killwaiter = true;
      waiter = null;
    } finally {
      killwaiter = true;
      waiter = null;
    }
  }
}
}
