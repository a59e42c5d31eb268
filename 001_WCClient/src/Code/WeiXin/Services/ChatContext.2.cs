/*
 * Builds contact views from the shared Contact_All and Contact_Latest collections and exposes the
 * sync-related events of ChatContext. Get_Contact_List returns collapsed ListGroupItem groups: one
 * filled from Contact_Latest newest first, one for rooms, one per category from
 * WeiXinApp.GetCategoryList, and a fallback group. GetFriendList and GetGroupChatList return flat
 * filtered lists instead. All three hold the Contact_All lock while reading, skip entries that are
 * not WXUser and the signed-in user in me, and log failures rather than rethrow them. Each event
 * keeps its handlers in a backing delegate field updated by a lock-free compare-and-swap loop.
 */
namespace WCClient.Code.WeiXin.Services
{
  public partial class ChatContext
  {
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public System.Collections.Generic.List<object> Get_Contact_List() {
      // Groups are copied into this list only in the final loop, so any exception thrown before
      // that point leaves it empty.
      System.Collections.Generic.List<object> result = new System.Collections.Generic.List<object>();
      try {
        // Contact_All doubles as the lock object, and Contact_Latest is read under this same lock
        // rather than a lock of its own.
        lock (this.Contact_All) {
          System.Collections.Generic.List<string> categories = WeiXinApp.GetCategoryList();
          System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<WCClient.Code.WeiXin.Models.WXUser>> groups = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<WCClient.Code.WeiXin.Models.WXUser>>();
          // The key from resource 93960 is added first and receives every WXUser in
          // Contact_Latest. The ContainsKey guards keep Add from throwing ArgumentException when a
          // key repeats.
          if (!groups.ContainsKey(global::StringTable.ResourceLookup.GetString(93960))) {
            groups.Add(global::StringTable.ResourceLookup.GetString(93960), new System.Collections.Generic.List<WCClient.Code.WeiXin.Models.WXUser>());
          }
          // The key from resource 82534 collects the room contacts found in Contact_All.
          if (!groups.ContainsKey(global::StringTable.ResourceLookup.GetString(82534))) {
            groups.Add(global::StringTable.ResourceLookup.GetString(82534), new System.Collections.Generic.List<WCClient.Code.WeiXin.Models.WXUser>());
          }
          System.Linq.IOrderedEnumerable<object> latest;
          foreach (string category in categories) {
            // A category that repeats in the list, or equals a key already added, is merged into
            // the existing group instead of throwing. For example, categories [A, A] yield a
            // single group A.
            if (!groups.ContainsKey(category)) {
              groups.Add(category, new System.Collections.Generic.List<WCClient.Code.WeiXin.Models.WXUser>());
            }
          }
          // The key from resource 82542 is the fallback for contacts whose Category is null, empty
          // or matches no key added above.
          if (!groups.ContainsKey(global::StringTable.ResourceLookup.GetString(82542))) {
            groups.Add(global::StringTable.ResourceLookup.GetString(82542), new System.Collections.Generic.List<WCClient.Code.WeiXin.Models.WXUser>());
          }
          // Sorts Contact_Latest newest first by the DateTime that SortKeySource.GetSortKey
          // returns. The selector delegate is built on first use and cached in SortKeySelector for
          // later calls. The sort is deferred, so it runs when the loop below enumerates it, still
          // inside the lock.
          latest = System.Linq.Enumerable.OrderByDescending<object, System.DateTime>(this.Contact_Latest, ChatContext.SortKeyCache.SortKeySelector ?? (ChatContext.SortKeyCache.SortKeySelector = new System.Func<object, System.DateTime>(ChatContext.SortKeyCache.SortKeySource.GetSortKey)));
          foreach (object item in latest) {
            WCClient.Code.WeiXin.Models.WXUser user = item as WCClient.Code.WeiXin.Models.WXUser;
            if (user == null) {
              continue;
            }
            // A user listed in Contact_Latest is not removed from Contact_All, so the same object
            // can appear both here and in a category group below.
            user.IsChecked = false;
            groups[global::StringTable.ResourceLookup.GetString(93960)].Add(user);
          }
          foreach (object entry in this.Contact_All) {
            WCClient.Code.WeiXin.Models.WXUser contact = entry as WCClient.Code.WeiXin.Models.WXUser;
            if (contact == null) {
              continue;
            }
            // string.Compare also returns 0 when both names are null. If me is null, this throws
            // on the first WXUser, and the catch logs it and returns an empty list.
            if (string.Compare(contact.UserName, this.me.UserName) == 0) {
              continue;
            }
            contact.IsChecked = false;
            // Rooms are tested before the brand flag, so a room that is also marked as a brand
            // still lands in the 82534 group.
            if (contact.isRoomContact() && groups.ContainsKey(global::StringTable.ResourceLookup.GetString(82534))) {
              groups[global::StringTable.ResourceLookup.GetString(82534)].Add(contact);
            } else {
              // Brand contacts that are not rooms are left out of every group.
              if (contact.isBrandContact) {
                continue;
              }
              // Example: Category "X" joins group X when GetCategoryList returned "X". Category
              // "Y" that the list lacks, or an empty Category, goes to the 82542 group instead.
              if (!string.IsNullOrEmpty(contact.Category) && groups.ContainsKey(contact.Category)) {
                groups[contact.Category].Add(contact);
              } else {
                groups[global::StringTable.ResourceLookup.GetString(82542)].Add(contact);
              }
            }
          }
          // Every key yields a group, even one with no members, and each group starts collapsed.
          foreach (System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.List<WCClient.Code.WeiXin.Models.WXUser>> pair in groups) {
            WCClient.Code.WeiXin.Models.ListGroupItem group = new WCClient.Code.WeiXin.Models.ListGroupItem();
            group.GroupName = pair.Key;
            group.Items.AddRange(pair.Value);
            group.Collapsed = true;
            result.Add(group);
          }
        }
      } catch (System.Exception ex) {
        // On success the result holds at least the three fixed groups, so an empty list can only
        // come from this catch path after the error is logged.
        WCClient.Code.Common.LogHelper.Log(global::StringTable.ResourceLookup.GetString(93972) + ex.ToString());
      }
      return result;
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public System.Collections.Generic.List<object> GetFriendList() {
      System.Collections.Generic.List<object> result = new System.Collections.Generic.List<object>();
      try {
        lock (this.Contact_All) {
          foreach (object entry in this.Contact_All) {
            WCClient.Code.WeiXin.Models.WXUser user = entry as WCClient.Code.WeiXin.Models.WXUser;
            if (user == null) {
              continue;
            }
            // A null me throws here on the first WXUser, before anything is added, so the caller
            // receives an empty list.
            if (string.Compare(user.UserName, this.me.UserName) == 0) {
              continue;
            }
            if (user.isRoomContact()) {
              continue;
            }
            if (user.isBrandContact) {
              continue;
            }
            result.Add(entry);
          }
        }
      } catch (System.Exception ex) {
        WCClient.Code.Common.LogHelper.Log(global::StringTable.ResourceLookup.GetString(94066) + ex.ToString());
      }
      return result;
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public System.Collections.Generic.List<object> GetGroupChatList() {
      System.Collections.Generic.List<object> result = new System.Collections.Generic.List<object>();
      try {
        lock (this.Contact_All) {
          foreach (object entry in this.Contact_All) {
            WCClient.Code.WeiXin.Models.WXUser user = entry as WCClient.Code.WeiXin.Models.WXUser;
            if (user == null) {
              continue;
            }
            if (string.Compare(user.UserName, this.me.UserName) == 0) {
              continue;
            }
            if (user.isRoomContact()) {
              result.Add(entry);
            }
          }
        }
      } catch (System.Exception ex) {
        // The error is logged under its own resource prefix, and whatever entries were collected
        // before the exception are still returned.
        WCClient.Code.Common.LogHelper.Log(global::StringTable.ResourceLookup.GetString(94154) + ex.ToString());
      }
      return result;
    }
    /// <summary>
    /// Handlers live in msgSyncHandler. These custom accessors replace the default field-like event
    /// code with an explicit retry loop.
    /// </summary>
    public event WXSyncEventHandler WXMsgSync {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      add {
        WXSyncEventHandler expected = null, current, updated;
        current = this.msgSyncHandler;
        // Takes a snapshot of the field and builds a combined delegate from it. CompareExchange
        // stores that delegate only if the field still equals the snapshot. If another thread
        // changed the field in between, the returned value becomes the new snapshot and the loop
        // retries, so no concurrent add or remove is lost. Combining with a null snapshot yields
        // value alone.
        do {
          expected = current;
          updated = (WXSyncEventHandler)System.Delegate.Combine(expected, value);
          current = System.Threading.Interlocked.CompareExchange<WXSyncEventHandler>(ref this.msgSyncHandler, updated, expected);
        } while ((object) current != expected);
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      remove {
        WXSyncEventHandler expected = null, current, updated;
        current = this.msgSyncHandler;
        // Delegate.Remove returns null when the last handler is removed. It returns the list
        // unchanged when value was never subscribed, in which case the exchange succeeds and the
        // loop exits at once.
        do {
          expected = current;
          updated = (WXSyncEventHandler)System.Delegate.Remove(expected, value);
          current = System.Threading.Interlocked.CompareExchange<WXSyncEventHandler>(ref this.msgSyncHandler, updated, expected);
        } while ((object) current != expected);
      }
    }
    /// <summary>
    /// Same compare-and-swap add/remove pattern as WXMsgSync, backed by chatListSyncHandler.
    /// </summary>
    public event WXChatListSyncEventHandler WXChatListSync {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      add {
        WXChatListSyncEventHandler expected = null, current, updated;
        current = this.chatListSyncHandler;
        do {
          expected = current;
          updated = (WXChatListSyncEventHandler)System.Delegate.Combine(expected, value);
          current = System.Threading.Interlocked.CompareExchange<WXChatListSyncEventHandler>(ref this.chatListSyncHandler, updated, expected);
        } while ((object) current != expected);
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      remove {
        WXChatListSyncEventHandler expected = null, current, updated;
        current = this.chatListSyncHandler;
        do {
          expected = current;
          updated = (WXChatListSyncEventHandler)System.Delegate.Remove(expected, value);
          current = System.Threading.Interlocked.CompareExchange<WXChatListSyncEventHandler>(ref this.chatListSyncHandler, updated, expected);
        } while ((object) current != expected);
      }
    }
    /// <summary>
    /// Same retry-loop accessors, backed by syncStopHandler.
    /// </summary>
    public event WXSyncStopEventHandler WXSyncStop {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      add {
        WXSyncStopEventHandler expected = null, current, updated;
        current = this.syncStopHandler;
        do {
          expected = current;
          updated = (WXSyncStopEventHandler)System.Delegate.Combine(expected, value);
          current = System.Threading.Interlocked.CompareExchange<WXSyncStopEventHandler>(ref this.syncStopHandler, updated, expected);
        } while ((object) current != expected);
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      remove {
        WXSyncStopEventHandler expected = null, current, updated;
        current = this.syncStopHandler;
        do {
          expected = current;
          updated = (WXSyncStopEventHandler)System.Delegate.Remove(expected, value);
          current = System.Threading.Interlocked.CompareExchange<WXSyncStopEventHandler>(ref this.syncStopHandler, updated, expected);
        } while ((object) current != expected);
      }
    }
    /// <summary>
    /// WXDelContactSync, WXAddContactSync and WXNewContactSync share the WXSyncUpdateEventHandler
    /// type, but each has its own backing field, so subscribing to one does not subscribe to the
    /// others.
    /// </summary>
    public event WXSyncUpdateEventHandler WXDelContactSync {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      add {
        WXSyncUpdateEventHandler expected = null, current, updated;
        current = this.delContactSyncHandler;
        do {
          expected = current;
          updated = (WXSyncUpdateEventHandler)System.Delegate.Combine(expected, value);
          current = System.Threading.Interlocked.CompareExchange<WXSyncUpdateEventHandler>(ref this.delContactSyncHandler, updated, expected);
        } while ((object) current != expected);
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      remove {
        WXSyncUpdateEventHandler expected = null, current, updated;
        current = this.delContactSyncHandler;
        do {
          expected = current;
          updated = (WXSyncUpdateEventHandler)System.Delegate.Remove(expected, value);
          current = System.Threading.Interlocked.CompareExchange<WXSyncUpdateEventHandler>(ref this.delContactSyncHandler, updated, expected);
        } while ((object) current != expected);
      }
    }
    /// <summary>
    /// Backed by addContactSyncHandler, using the same compare-and-swap loop.
    /// </summary>
    public event WXSyncUpdateEventHandler WXAddContactSync {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      add {
        WXSyncUpdateEventHandler expected = null, current, updated;
        current = this.addContactSyncHandler;
        do {
          expected = current;
          updated = (WXSyncUpdateEventHandler)System.Delegate.Combine(expected, value);
          current = System.Threading.Interlocked.CompareExchange<WXSyncUpdateEventHandler>(ref this.addContactSyncHandler, updated, expected);
        } while ((object) current != expected);
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      remove {
        WXSyncUpdateEventHandler expected = null, current, updated;
        current = this.addContactSyncHandler;
        do {
          expected = current;
          updated = (WXSyncUpdateEventHandler)System.Delegate.Remove(expected, value);
          current = System.Threading.Interlocked.CompareExchange<WXSyncUpdateEventHandler>(ref this.addContactSyncHandler, updated, expected);
        } while ((object) current != expected);
      }
    }
    /// <summary>
    /// Backed by newContactSyncHandler, using the same compare-and-swap loop.
    /// </summary>
    public event WXSyncUpdateEventHandler WXNewContactSync {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      add {
        WXSyncUpdateEventHandler expected = null, current, updated;
        current = this.newContactSyncHandler;
        do {
          expected = current;
          updated = (WXSyncUpdateEventHandler)System.Delegate.Combine(expected, value);
          current = System.Threading.Interlocked.CompareExchange<WXSyncUpdateEventHandler>(ref this.newContactSyncHandler, updated, expected);
        } while ((object) current != expected);
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      remove {
        WXSyncUpdateEventHandler expected = null, current, updated;
        current = this.newContactSyncHandler;
        do {
          expected = current;
          updated = (WXSyncUpdateEventHandler)System.Delegate.Remove(expected, value);
          current = System.Threading.Interlocked.CompareExchange<WXSyncUpdateEventHandler>(ref this.newContactSyncHandler, updated, expected);
        } while ((object) current != expected);
      }
    }
    /// <summary>
    /// Backed by syncLocalDataHandler. Add and remove retry until the exchange sees an unchanged
    /// field.
    /// </summary>
    public event WXSyncLocalDataEventHandler WXLocalDataSync {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      add {
        WXSyncLocalDataEventHandler expected = null, current, updated;
        current = this.syncLocalDataHandler;
        do {
          expected = current;
          updated = (WXSyncLocalDataEventHandler)System.Delegate.Combine(expected, value);
          current = System.Threading.Interlocked.CompareExchange<WXSyncLocalDataEventHandler>(ref this.syncLocalDataHandler, updated, expected);
        } while ((object) current != expected);
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      remove {
        WXSyncLocalDataEventHandler expected = null, current, updated;
        current = this.syncLocalDataHandler;
        do {
          expected = current;
          updated = (WXSyncLocalDataEventHandler)System.Delegate.Remove(expected, value);
          current = System.Threading.Interlocked.CompareExchange<WXSyncLocalDataEventHandler>(ref this.syncLocalDataHandler, updated, expected);
        } while ((object) current != expected);
      }
    }
    /// <summary>
    /// Backed by contactUpdateHandler, using the same lock-free add and remove loop as the other
    /// events here.
    /// </summary>
    public event WXContactUpdateHandler WXContactUpdate {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      add {
        WXContactUpdateHandler expected = null, current, updated;
        current = this.contactUpdateHandler;
        do {
          expected = current;
          updated = (WXContactUpdateHandler)System.Delegate.Combine(expected, value);
          current = System.Threading.Interlocked.CompareExchange<WXContactUpdateHandler>(ref this.contactUpdateHandler, updated, expected);
        } while ((object) current != expected);
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      remove {
        WXContactUpdateHandler expected = null, current, updated;
        current = this.contactUpdateHandler;
        do {
          expected = current;
          updated = (WXContactUpdateHandler)System.Delegate.Remove(expected, value);
          current = System.Threading.Interlocked.CompareExchange<WXContactUpdateHandler>(ref this.contactUpdateHandler, updated, expected);
        } while ((object) current != expected);
      }
    }
  }
}
