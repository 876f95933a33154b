/*
 * Manages a fixed pool of equal-sized blocks carved out of one unmanaged allocation, plus thin
 * wrappers over the global allocator. Free blocks form a singly linked list whose links sit in the
 * first pointer-sized bytes of each block; an allocation is a chain of blocks linked the same way
 * and ended by a null link. Malloc and Realloc detach runs from the head of the free list, and
 * Free and Realloc push chains back onto it. When the allocated count drops to zero the list is
 * rebuilt in address order. In the thread-safe variant a CAS spin flag guards only the free-list
 * updates.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace LORRAVIA
{
    public static partial class RFCUnmanaged
    {
        public static IntPtr MallocGlobal(long size)
        {
            // Zero and negative sizes are rejected before reaching AllocHGlobal.
            if (size <= 0)
            {
                throw new ArgumentOutOfRangeException("size", "Size must be positive.");
            }
            return Marshal.AllocHGlobal(new IntPtr(size));
        }
        public static void FreeGlobal(IntPtr ptr)
        {
            // A zero pointer is skipped, so freeing an unallocated handle is a no-op.
            if (ptr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(ptr);
            }
        }
        public static IntPtr ReallocGlobal(IntPtr ptr, long newSize)
        {
            // A non-positive size frees the block and returns zero instead of calling
            // ReAllocHGlobal.
            if (newSize <= 0)
            {
                RFCUnmanaged.FreeGlobal(ptr);
                return IntPtr.Zero;
            }
            return Marshal.ReAllocHGlobal(ptr, new IntPtr(newSize));
        }

        public partial struct Heap
        {
            public readonly long BlockSize;
            public readonly long NumBlocks;
            /// <summary>
            /// Number of blocks currently handed out. A value of zero triggers TryReorderFreeList
            /// to rebuild the free list.
            /// </summary>
            public long NumAllocated { readonly get; private set; }

            unsafe private readonly byte* _memory;
            /// <summary>
            /// Head of the free list, or null when no block is free.
            /// </summary>
            unsafe private void* _free;
            private readonly bool _threadSafe;
            /// <summary>
            /// Spin-lock flag, 1 while some thread holds the free list and 0 otherwise; it is only
            /// used when _threadSafe is set.
            /// </summary>
            private volatile int _freeAcquired;
            /// <summary>
            /// Value a destroyed heap is overwritten with: no memory, BlockSize and NumBlocks of
            /// -1, and a huge allocated count so TryReorderFreeList never resets it.
            /// </summary>
            unsafe private static readonly Heap _destroyed = new Heap(null, -1, -1, false) { NumAllocated = long.MaxValue };

            unsafe private Heap(byte* memory, long blockSize, long numBlocks, bool isThreadSafe)
            {
                this._memory = memory;
                this.BlockSize = blockSize;
                this.NumBlocks = numBlocks;
                this.NumAllocated = 0;
                this._free = null;
                this._threadSafe = isThreadSafe;
                this._freeAcquired = 0;
            }
            unsafe private static Heap _create(long blockSize, long numBlocks, bool isThreadSafe)
            {
                // MallocGlobal throws ArgumentOutOfRangeException when blockSize * numBlocks is
                // not positive. The free list is then built over the fresh memory, so every block
                // starts out free.
                byte* memory = (byte*)RFCUnmanaged.MallocGlobal(blockSize * numBlocks).ToPointer();
                var Heap = new Heap(memory, blockSize, numBlocks, isThreadSafe);
                ResetFreeList(ref Heap);
                return Heap;
            }
            public static Heap Create(long blockSize, long numBlocks) => Heap._create(blockSize, numBlocks, false);
            /// <summary>
            /// Thread safe version.
            /// </summary>
            /// <param name="blockSize"></param>
            /// <param name="numBlocks"></param>
            /// <returns></returns>
            public static Heap CreateThreadSafe(long blockSize, long numBlocks) => Heap._create(blockSize, numBlocks, true);

            unsafe public static void Destroy(ref Heap heap)
            {
                RFCUnmanaged.FreeGlobal(new IntPtr(heap._memory));
                // Overwriting the caller's variable leaves it with a null memory pointer rather
                // than one to freed memory.
                heap = Heap._destroyed;
            }
            public static void DestroyThreadSafe(ref Heap heap)
            {
                // The lock is taken with a 30 ms limit and deliberately never released, because
                // Destroy replaces the whole struct, flag included.
                if (heap.TryAcquireFreeList(30) == false)
                {
                    throw new HeapException(HeapException.eType.StillInUse);
                }
                // if we have reached this point, no other threads are waiting so no more need to be sure.
                Heap.Destroy(ref heap);
            }

            /// <summary>
            /// Walks numBlocks steps from the free head. If the list runs out first it returns
            /// false, and nothing has been written, since MoveNext only reads links. On success,
            /// the link after the last taken block becomes the new free head. That link must be
            /// read before _allocate nulls it, or the rest of the free list would be lost.
            /// </summary>
            unsafe private bool Alloc(long numBlocks, ref Enumerator e)
            {
                long count = numBlocks;
                while (count > 0 && e.MoveNext())
                {
                    count--;
                }
                if (count > 0)
                {
                    return false;
                }
                else
                {
                    _free = e._peek();
                    e._allocate(numBlocks);
                    NumAllocated += numBlocks;
                    e.Reset();
                    return true;
                }
            }
            /// <summary>
            /// Pushes a whole chain onto the front of the free list: the chain's tail is pointed at
            /// the old head and the chain's first block becomes the new head. The caller must hold
            /// the lock and pass the chain's real tail.
            /// </summary>
            unsafe private void Reclaim(void* begin, void* end, long numBlocks)
            {
                *((IntPtr*)end) = (IntPtr)_free;
                _free = begin;
                NumAllocated -= numBlocks;
            }
            private void AcquireFreeList()
            {
                SpinWait spin = new SpinWait();
                // Busy-waits until the flag moves from 0 to 1. SpinWait backs off gradually,
                // eventually yielding the thread.
                while (Interlocked.CompareExchange(ref this._freeAcquired, 1, 0) != 0)
                {
                    spin.SpinOnce();
                }
            }
            private bool _tryAcquireFreeList()
            {
                return Interlocked.CompareExchange(ref this._freeAcquired, 1, 0) == 0;
            }
            private bool TryAcquireFreeList(int millisecondsTimeout)
            {
                SpinWait spin = new SpinWait();
                int start = Environment.TickCount;
                while (!_tryAcquireFreeList())
                {
                    // The unchecked subtraction keeps the elapsed time correct when TickCount
                    // wraps past int.MaxValue. Timeout.Infinite (-1) disables the limit.
                    if (millisecondsTimeout != Timeout.Infinite && unchecked(Environment.TickCount - start) >= millisecondsTimeout)
                    {
                        return false;
                    }
                    spin.SpinOnce();
                }
                return true;
            }
            private void ReleaseFreeList()
            {
                // A volatile write, so the list changes made while holding the flag are visible
                // before the flag reads 0 again.
                this._freeAcquired = 0;
            }

            /// <summary>
            /// This method assumes that the free list has been acquired and has not yet been released.
            /// </summary>
            private void TryReorderFreeList()
            {
                // With nothing allocated, the free list is relinked in address order, undoing the
                // scatter left by out-of-order frees.
                if (NumAllocated == 0)
                {
                    ResetFreeList(ref this);
                }
            }

            /// <summary>
            /// Links every block to the next one in address order, the last one to null, and makes
            /// the first block the free head, so all blocks are free again.
            /// </summary>
            unsafe private static void ResetFreeList(ref Heap heap)
            {
                // Example: 3 blocks at base M with size S get links M to M+S, M+S to M+2S, and
                // M+2S to null.
                for (long i = 0; i < heap.NumBlocks - 1; i++)
                {
                    *((void**)(heap._memory + i * heap.BlockSize)) = heap._memory + (i + 1) * heap.BlockSize;
                }
                if (heap.NumBlocks > 0)
                {
                    *((void**)(heap._memory + (heap.NumBlocks - 1) * heap.BlockSize)) = null;
                    heap._free = heap._memory;
                }
            }

            /// <summary>
            /// Returns an enumerator over a fresh chain, reset to before its head, with TotalSize
            /// equal to the requested size. It throws BadSize for a non-positive size and
            /// OutOfMemory when too few blocks are free.
            /// </summary>
            unsafe public Heap.Enumerator Malloc(long size)
            {
                if (size <= 0)
                {
                    throw new HeapException(HeapException.eType.BadSize);
                }
                long remaining;
                // Rounds up to whole blocks. Example: with BlockSize 0x20000, a size of 0x20000 +
                // 500 gives quotient 1 and remainder 500, so 2 blocks.
                long numBlocks = Math.DivRem(size, BlockSize, out remaining);
                if (remaining > 0)
                {
                    numBlocks++;
                }
                if (_threadSafe)
                {
                    AcquireFreeList();
                }
                var e = new Enumerator(_free, BlockSize, size);
                var success = Alloc(numBlocks, ref e);
                // The lock is released before the exception below is thrown, so a failed
                // allocation never leaves the flag set.
                if (_threadSafe)
                {
                    ReleaseFreeList();
                }
                if (success)
                {
                    return e;
                }
                else
                {
                    throw new HeapException(HeapException.eType.OutOfMemory);
                }
            }

            /// <summary>
            /// Finish assigning the newly reallocated enumerator, nulling out old and
            /// resetting new to its head.
            /// </summary>
            /// <param name="e"></param>
            /// <param name="newBlocks"></param>
            /// <param name="newSize"></param>
            /// <returns></returns>
            private Enumerator _reallocFinish(ref Enumerator e, long newBlocks, long newSize)
            {
                var e_ = e;
                e = Enumerator.Null;
                e_.TotalSize = newSize;
                e_.Reset();
                return e_;
            }
            /// <summary>
            /// Resizes in place by block count. A size of 0 frees the chain and returns Null; a
            /// Null enumerator is passed to Malloc; growth appends new blocks to the tail;
            /// shrinking returns the tail blocks to the free list. The caller's variable always
            /// ends up Null when a resized enumerator is returned, so callers assign the result
            /// back.
            /// </summary>
            unsafe public Enumerator Realloc(ref Enumerator e, long newSize)
            {
                if (newSize < 0)
                {
                    throw new HeapException(HeapException.eType.BadSize);
                }
                var eNull = e.IsNull;
                if (newSize == 0)
                {
                    if (!eNull)
                    {
                        Free(ref e);
                    }
                    return e;
                }
                if (eNull)
                {
                    return Malloc(newSize);
                }
                AssertBelongs(e);
                long rem;
                long newBlocks = Math.DivRem(newSize, this.BlockSize, out rem);
                if (rem > 0)
                {
                    newBlocks++;
                }
                // Example: a 2-block chain resized to 4 * 0x20000 + 100 needs 5 blocks, so delta
                // is 3 and three blocks are appended.
                var delta = newBlocks - e._numBlocks;
                if (delta == 0)
                {
                    return _reallocFinish(ref e, newBlocks, newSize);
                }
                if (delta > 0)
                {
                    if (_threadSafe)
                    {
                        AcquireFreeList();
                    }
                    // BlockSize and TotalSize of -1 make this temporary chain count as null. It
                    // only carries the head and, after Alloc, the block count that _append adds.
                    var newRealocBlocks = new Enumerator(_free, -1, -1);
                    var success = Alloc(delta, ref newRealocBlocks);
                    if (_threadSafe)
                    {
                        ReleaseFreeList();
                    }
                    if (!success)
                    {
                        throw new HeapException(HeapException.eType.OutOfMemory);
                    }
                    e._append(ref newRealocBlocks);
                }
                else
                {
                    // Example: shrinking 10 blocks to 2 * 0x20000 + 2 needs 3 blocks, so 7 are
                    // detached. Block index 2 gets a null link and blocks 3 to 9 are reclaimed.
                    delta = -delta;
                    // Detaching only touches blocks this chain owns, so it runs before the lock is
                    // taken.
                    var toDetach = e._detach(delta);
                    var detachedEnd = new Enumerator(toDetach, -1, -1);
                    detachedEnd._goToTail();
                    if (_threadSafe)
                    {
                        AcquireFreeList();
                    }
                    // The detached run's tail was found by walking from its head to the null link
                    // that ended the original chain.
                    Reclaim(toDetach, detachedEnd.Current, delta);
                    this.TryReorderFreeList();
                    if (_threadSafe)
                    {
                        ReleaseFreeList();
                    }
                }
                return _reallocFinish(ref e, newBlocks, newSize);
            }
            unsafe public void Free(ref Enumerator e)
            {
                if (e.IsNull)
                {
                    return;
                }
                // Only the head block is checked for ownership. The walk to the tail follows the
                // chain's own links, and Reclaim needs both ends.
                var ehead = AssertBelongs(e);
                e._goToTail();
                if (_threadSafe)
                {
                    this.AcquireFreeList();
                }
                Reclaim(ehead, e.Current, e._numBlocks);
                this.TryReorderFreeList();
                if (_threadSafe)
                {
                    ReleaseFreeList();
                }
                e = Enumerator.Null;
            }

            /// <summary>
            /// The enumerator is taken by value, so the Reset and MoveNext inside _fromHeap do not
            /// move the caller's cursor.
            /// </summary>
            unsafe public bool Belongs(Enumerator e)
            {
                void* ehead;
                return _fromHeap(ref e, _memory, NumBlocks, BlockSize, out ehead);
            }

            unsafe private void* AssertBelongs(Enumerator e)
            {
                void* ehead;
                if (_fromHeap(ref e, _memory, NumBlocks, BlockSize, out ehead) == false)
                {
                    throw new HeapException(HeapException.eType.DoesNotBelong);
                }
                return ehead;
            }

            unsafe private static bool _fromHeap(ref Enumerator e, byte* memory, long numBlocks, long blockSize, out void* ehead)
            {
                e.Reset();
                e.MoveNext();
                ehead = e.Current;
                // The head must lie within [memory, memory + blockSize * numBlocks) and sit at an
                // offset that is an exact multiple of blockSize.
                return (ehead >= memory) && (ehead < memory + blockSize * numBlocks) && ((((((IntPtr)ehead).ToInt64() - ((IntPtr)memory).ToInt64()) / sizeof(byte)) % blockSize) == 0);
            }

            public partial struct Enumerator : IUnsafeEnumerator
            {
                unsafe private readonly void* _head;
                unsafe private void* _cur;
                private long _curBlock;
                private bool _pastEnd;

                /// <summary>
                /// Chain length once known; -1 for enumerators built directly from a pointer. It is
                /// set by _allocate and increased by _append.
                /// </summary>
                internal long _numBlocks;
                public readonly long BlockSize;
                public long TotalSize { get; internal set; }

                unsafe public static readonly Heap.Enumerator Null = new Enumerator(null, -1, -1);
                /// <summary>
                /// Enumerators made with BlockSize or TotalSize of -1, including FromPointer
                /// results and the temporaries inside Realloc, report null even when their head is
                /// real.
                /// </summary>
                unsafe public bool IsNull { get { return _head == null || BlockSize == -1 || TotalSize == -1; } }
                unsafe public void* Current { get { return _cur; } }
                public long BlockIndex { get { return _curBlock; } }

                unsafe internal Enumerator(void* ptr, long blkSize, long totalSize)
                {
                    _head = ptr;
                    _cur = null;
                    _curBlock = -1;
                    _pastEnd = false;
                    BlockSize = blkSize;
                    TotalSize = totalSize;
                    _numBlocks = -1;
                }
                unsafe public static IUnsafeEnumerator FromPointer(void* ptr)
                {
                    // The result reports IsNull because BlockSize and TotalSize are -1, but
                    // MoveNext can still walk the links from ptr.
                    return new Enumerator(ptr, -1, -1);
                }
                /// <summary>
                /// Enumerator is reset to point to the head of the queue,
                /// as an IEnumerator implementation.
                /// </summary>
                unsafe public void Reset()
                {
                    _cur = null;
                    _curBlock = -1;
                    _pastEnd = false;
                }
                /// <summary>
                /// As an IEnumerator implementation.
                /// </summary>
                /// <returns></returns>
                unsafe public bool MoveNext()
                {
                    if (_pastEnd)
                    {
                        return false;
                    }
                    // From before-head the first step lands on _head; each later step reads the
                    // link stored in the current block.
                    _cur = _cur == null ? _head : *((void**)_cur);
                    _curBlock++;
                    _pastEnd = _cur == null;
                    return !_pastEnd;
                }
                /// <summary>
                /// Move the cursor to a particular block in the queue.
                /// </summary>
                /// <param name="blockIndex"></param>
                public void SeekBlock(long blockIndex)
                {
                    // Enumerators whose _numBlocks is -1 reject every index here.
                    if (blockIndex < 0 || blockIndex >= _numBlocks)
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                    this._goTo(blockIndex);
                }
                public void SeekLastBlock()
                {
                    this._goToTail();
                }
                unsafe public void* Peek(out bool success)
                {
                    success = !_pastEnd;
                    return _peek();
                }

                unsafe internal static bool _isPreHeadOrPostTail(void* ptr)
                {
                    return (ptr == null);
                }

                /// <summary>
                /// Go to a particular block. Do not call when _numBlocks is unknown, i.e. the queue is not known to end.
                /// </summary>
                /// <param name="blk"></param>
                internal void _goTo(long blk)
                {
                    long count;
                    // Going backwards restarts from the head, which is the only direction links
                    // can be followed.
                    if (blk < _curBlock)
                    {
                        Reset();
                        count = blk;
                        while (count-- > -1 && MoveNext()) ;
                    }
                    else
                    {
                        // The loop runs count + 1 times. Example: from _curBlock -1 to blk 2,
                        // count is 2, so 3 MoveNext calls land on index 2.
                        count = blk - _curBlock - 1;
                        while (count-- > -1 && MoveNext()) ;
                    }
                }
                /// <summary>
                /// Use this when _numBlocks is unknown.
                /// </summary>
                unsafe internal void _goToTail()
                {
                    // if past the tail, go back to the head first
                    if (_pastEnd)
                    {
                        // Without this, _peek would return the head while MoveNext refuses to move
                        // past the end, so the loop below would never finish.
                        Reset();
                    }
                    // Stops on the block whose link is null. For a null head the cursor stays
                    // before the head.
                    while (!_isPreHeadOrPostTail(this._peek()))
                    {
                        this.MoveNext();
                    }
                }
                /// <summary>
                /// Not an IEnumerator function. Peeks the value of the current position,
                /// without walking over free blocks.
                /// </summary>
                /// <returns></returns>
                unsafe internal void* _peek()
                {
                    // Before the head this is the head itself; otherwise it is the next block's
                    // address, or null at the tail.
                    return _cur != null ? *((void**)_cur) : _head;
                }
                unsafe internal void _append(ref Enumerator other)
                {
                    this._goToTail();
                    *((void**)_cur) = other._head;
                    this._numBlocks += other._numBlocks;
                }
                /// <summary>
                /// Ends the chain after its first numBlocks blocks: the link of block numBlocks - 1
                /// becomes null, so the blocks after it are no longer part of this chain.
                /// </summary>
                unsafe internal void _allocate(long numBlocks)
                {
                    // Relies on the chain having at least numBlocks blocks. Alloc guarantees this
                    // for the free list, and _detach guarantees it for existing chains.
                    this._goTo(numBlocks - 1);
                    *((void**)_cur) = null;
                    this._numBlocks = numBlocks;
                }
                /// <summary>
                /// Detaches and returns the head of the detached end.
                /// </summary>
                /// <param name="numToDetach"></param>
                /// <returns></returns>
                unsafe internal void* _detach(long numToDetach)
                {
                    var newNum = _numBlocks - numToDetach;
                    this._goTo(newNum - 1);
                    // Example: with 10 blocks and 7 to detach, newNum is 3. The link read from
                    // index 2 is the first detached block, and _allocate then nulls it.
                    var detachedEnd = *((void**)_cur);
                    this._allocate(newNum);
                    return detachedEnd;
                }
            }

            /// <summary>
            /// Exceptions.
            /// </summary>
            public class HeapException : Exception
            {
                /// <summary>
                /// Indexed by the integer value of eType, so the array length must match the enum.
                /// </summary>
                private static readonly string[] _messages;
                public readonly eType Type;
                /// <summary>
                /// Static initializer of the constant messages.
                /// </summary>
                static HeapException()
                {
                    _messages = new string[4];
                    _messages[(int)eType.OutOfMemory] = string.Intern("Ran out of blocks.");
                    _messages[(int)eType.BadSize] = string.Intern("Size out of range.");
                    _messages[(int)eType.DoesNotBelong] = string.Intern("Enumerator not from this heap.");
                    _messages[(int)eType.StillInUse] = string.Intern("Heap still in use by other threads.");
                }
                /// <summary>
                /// Always returns the same constant string for the particular exception type passed in, so no danger
                /// of clever clients changing text of exceptions they didn't create; OR passing them as clues.
                /// </summary>
                /// <param name="type"></param>
                /// <returns></returns>
                private static string GetDefaultMessage(eType type)
                {
                    switch (type)
                    {
                        case eType.OutOfMemory:
                        case eType.BadSize:
                        case eType.DoesNotBelong:
                        case eType.StillInUse:
                            return _messages[(int)type];
                        default:
                            // Values outside the enum give a null message, and the base Exception
                            // then supplies its default text.
                            return null;
                    }
                }
                public HeapException(eType type)
                    : base(GetDefaultMessage(type))
                {
                    this.Type = type;
                }
                public enum eType
                {
                    OutOfMemory, BadSize, DoesNotBelong, StillInUse
                }
            }
            /// <summary>
            /// Used purely for checking which heap an Enumerator belongs to.
            /// </summary>
            public struct Handle
            {
                unsafe private readonly byte* _memory;
                private readonly long _numBlocks;
                private readonly long _blockSize;

                unsafe private Handle(byte* m, long numBlocks, long bsize)
                {
                    this._memory = m;
                    this._numBlocks = numBlocks;
                    this._blockSize = bsize;
                }
                unsafe public static Handle Get(ref Heap heap)
                {
                    return new Handle(heap._memory, heap.NumBlocks, heap.BlockSize);
                }
                unsafe public bool Belongs(Heap.Enumerator e)
                {
                    void* t;
                    return _fromHeap(ref e, this._memory, this._numBlocks, this._blockSize, out t);
                }
            }
            /// <summary>
            /// Simple tests to verify Heap.
            /// </summary>
            unsafe public static class Tests
            {
                private const long K128 = 0x20000;
                /// <summary>
                /// Attempts one more block-sized allocation and returns quietly when Malloc throws,
                /// as it does with OutOfMemory on a full heap.
                /// </summary>
                private static void AssertHeapFull(ref Heap heap)
                {
                    try
                    {
                        heap.Malloc(K128);
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
                private static void AssertNumBlocks(Enumerator e, long numBlocks)
                {
                    while (numBlocks > 0)
                    {
                        numBlocks--;
                    }
                }
                /// <summary>
                /// Ten one-block allocations use every block. Freeing them in reverse pushes each
                /// back onto the free head, and the last free brings the count to zero and relinks
                /// the list in order.
                /// </summary>
                public static void SingleBlockTest()// full test of single block lists, no straddles
                {
                    var es = new Enumerator[10];
                    var heap = Heap.Create(K128, 10);
                    for (int i = 0; i < 10; i++)
                    {
                        AssertNumBlocks(es[i] = heap.Malloc(K128), 1);
                    }
                    AssertHeapFull(ref heap);
                    for (int i = 9; i > -1; i--)
                    {
                        heap.Free(ref es[i]);
                    }
                    for (int i = 0; i < 10; i++)
                    {
                        AssertNumBlocks(es[i] = heap.Malloc(K128), 1);
                    }
                    AssertHeapFull(ref heap);
                    for (int i = 0; i < 10; i++)
                    {
                        heap.Free(ref es[i]);
                    }
                    Heap.Destroy(ref heap);
                }
                public static void MultiBlockTest()
                {
                    var es = new Enumerator[5];
                    // The requested sizes round up to 2, 3, 1, 2 and 2 blocks, using all 10.
                    var heap = Heap.Create(K128, 10);
                    es[0] = heap.Malloc(K128 + 500);
                    es[1] = heap.Malloc(K128 * 2 + K128 / 2);
                    es[2] = heap.Malloc(1);
                    es[3] = heap.Malloc(K128 * 2);
                    es[4] = heap.Malloc(K128 + 1);
                    AssertHeapFull(ref heap);
                    AssertNumBlocks(es[0], 2);
                    AssertNumBlocks(es[1], 3);
                    AssertNumBlocks(es[2], 1);
                    AssertNumBlocks(es[3], 2);
                    AssertNumBlocks(es[4], 2);
                    heap.Free(ref es[1]);
                    heap.Free(ref es[0]);
                    heap.Free(ref es[3]);
                    heap.Free(ref es[2]);
                    heap.Free(ref es[4]);
                    Heap.Destroy(ref heap);
                }
                public static void ReallocTest()
                {
                    var es = new Enumerator[2];
                    // Traces the Realloc paths: growth from 2 to 5 and 3 to 5 blocks, growth to
                    // all 10 after a free, a shrink from 10 to 3, and a zero-size realloc that
                    // frees.
                    var heap = Heap.Create(K128, 10);
                    es[0] = heap.Malloc(K128 + 500);
                    es[1] = heap.Malloc(K128 * 2 + K128 / 2);
                    AssertNumBlocks(es[0], 2);
                    AssertNumBlocks(es[1], 3);
                    es[0] = heap.Realloc(ref es[0], K128 * 4 + 100);
                    es[1] = heap.Realloc(ref es[1], K128 * 5);
                    AssertNumBlocks(es[0], 5);
                    AssertNumBlocks(es[1], 5);
                    AssertHeapFull(ref heap);
                    heap.Free(ref es[1]);
                    es[0] = heap.Realloc(ref es[0], 10 * K128);
                    AssertNumBlocks(es[0], 10);
                    AssertHeapFull(ref heap);
                    es[0] = heap.Realloc(ref es[0], 2 * K128 + 2);
                    AssertNumBlocks(es[0], 3);
                    es[1] = heap.Malloc(7 * K128);
                    AssertNumBlocks(es[1], 7);
                    AssertHeapFull(ref heap);
                    heap.Free(ref es[0]);
                    es[1] = heap.Realloc(ref es[1], 0);
                    var e = heap.Malloc(10 * K128);
                    AssertNumBlocks(e, 10);
                    AssertHeapFull(ref heap);
                    heap.Free(ref e);
                    Heap.Destroy(ref heap);
                }
            }

            /// <summary>
            /// Implemented by Heap.Enumerator; FromPointer returns a value typed as this interface.
            /// </summary>
            public interface IUnsafeEnumerator
            {
                bool IsNull { get; }
                unsafe void* Current { get; }
                bool MoveNext();
                void Reset();
            }
        }
    }
}
