/*
 * Fixed-size, lock-guarded cache of objects found by a tag, each with an attached property and an
 * expiry ttl seconds after insertion, plus a subclass for documents. Slots are parallel arrays
 * indexed together, and a slot counts as free while its tag is null. Add fills the first free slot
 * or otherwise overwrites the slot expiring soonest, and Get clears an expired entry only when it
 * meets it while searching for that tag.
 */
using System;
using RalsaTec;
namespace RalsaTec {
/* Base class for caching - keeps objects in a least-ttl-out cache
 count the number of instances for debugging. 
 */
public class Cache {
  /// <summary>
  /// Counts instances constructed and not yet finalized; the finalizer decrements it.
  /// </summary>
  public static int instances = 0;

  protected int size;
  protected int ttl;

  protected object[] tags;
  protected object[] objects;
  protected object[] properties;
  protected DateTime[] expires;
  

  public Cache(int size, int ttl) {
    tags = new object[size];
    objects = new object[size];
    properties = new object[size];
    expires = new DateTime[size];
    this.size = size;
    this.ttl = ttl;
    instances++;
  }

  ~Cache() {
    instances--;
  }

  public void Clear() {
    lock (this) {
      tags = new object[size];
      objects = new object[size];
      properties = new object[size];
      expires = new DateTime[size];
    }
  }

  public void Get(object tag, out object obj, out object prop) {
    DateTime now = DateTime.Now;
    int i;
    lock (this) {
      for(i=0; i<size; i++) {
	if(tags[i] != null && tags[i].Equals(tag)) {
	  // An expired match is cleared and the scan goes on, so a later live slot with the same tag
	  // can still be returned.
	  if(now > expires[i]) {
	    /* expired */
	    tags[i] = null; objects[i] = null; properties[i] = null;
	  } else {
	    obj = objects[i];
	    prop = properties[i];
	    return;
	  }
	}
      }
      obj = null; prop = null;
    }
  }

  public object Get(object tag) {
    object obj, prop;
    Get(tag, out obj, out prop);
    return obj;
  }

  public object GetProperty(object tag) {
    object obj, prop;
    Get(tag, out obj, out prop);
    return prop;
  }

  /// <summary>
  /// Add does not look for an existing entry with the same tag, so repeated adds can leave
  /// duplicates; Get returns the lowest-index live one, and Remove clears them all.
  /// </summary>
  public void Add(object obj, object tag, object prop) {
    int smallest = -1;
    int i;
    DateTime earliest;
    int ismall;
    lock (this) {
      for(i=0; i<size; i++) {
	if(tags[i] == null) {
	  smallest = i;
	  break;
	}
      }
      
      // No free slot: evict the one with the earliest expiry, which, with a single ttl for all
      // entries, is the oldest insertion; size must be at least 1 or expires[0] is out of range.
      if(smallest == -1) {
	earliest = expires[0];
	smallest = 0;

	for(ismall =1; ismall<size; ismall++) {
	  if(expires[ismall] < earliest) {
	    earliest = expires[ismall];
	    smallest = ismall;
	  }
	}
      }

      objects[smallest] = obj;
      tags[smallest] = tag;
      properties[smallest] = prop;
      expires[smallest] = DateTime.Now.AddSeconds(ttl);
    }
  }

  public void Remove(object tag) {
    lock(this) { 
      int i;
      for(i=0; i<size; i++) {
	if(tags[i] != null && tags[i].Equals(tag)) {
	  tags[i] = null; objects[i] = null; properties[i] = null; 
	}
      }
    }
  }
}

/// <summary>
/// Declares its own static instances, hiding the base counter, so constructing one increments both.
/// </summary>
public class DocumentCache : Cache {
  /* Cache for documents */
  public static int instances = 0;
  
  public DocumentCache(int size, int ttl) : base(size, ttl) {
    instances++;
  }

  ~DocumentCache() { instances--; }    

  public void UpdateReadFlags(int docnum) {
    int i;
    Document doc;
    int j;
    Reply reply;
    lock (this) {
      for(i=0; i<size; i++) {
	if(tags[i] != null) {
	  /* Non-null element */
	  doc= (Document)objects[i];
	  
	  // Every occupied slot must hold a Document, or the cast throws InvalidCastException.
	  for(j=0; j<doc.header.replies.Count; j++) {
	    if(((Reply)doc.header.replies[j]).docnum == docnum) {
	      /* Reply with the right docnum */
	      reply.docnum = docnum;
	      reply.id = ((Reply)doc.header.replies[j]).id;
	      reply.replyConf = ((Reply)doc.header.replies[j]).replyConf;
	      reply.dbread = true;
	      // Reply is a value type, so the element is rebuilt as a copy with dbread set and written
	      // back; changing a copy alone would leave the list unchanged.
	      doc.header.replies[j] = reply;
	    }
	  }
	}
      }
    }
  }
}


}
