/*
 * Holds pending page image requests in first-in, first-out order, backed by a list.
 */
using System.Collections.Generic;
using System;

namespace DocumentViewer {
	class ImageQueue {
		List<ImageQueueItem> queue;
		public ImageQueue() {
			queue = new List<ImageQueueItem>();
		}
		public void Enqueue(ImageQueueItem item) {
			queue.Add(item);
		}
		/// <summary>
		/// Returns the oldest request without removing it, or null when empty, so it stays queued
		/// until Dequeue.
		/// </summary>
		public ImageQueueItem Fetch() {
			if (queue.Count <= 0) {
				return null;
			}
			return queue[0];
		}
		public ImageQueueItem Dequeue() {
			if (queue.Count <= 0) {
				return null;
			}
			ImageQueueItem item = queue[0];
			queue.RemoveAt(0);
			return item;
		}
		public int Count() {
			return queue.Count;
		}
	}
}
