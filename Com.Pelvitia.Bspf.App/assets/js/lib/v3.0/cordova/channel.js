/*
 * Module "cordova/channel": onNativeReady is fired by the native browser once the page has loaded; it then
 * fires "deviceready" on the document.
 */
cordova.define("cordova/channel", function (require, exports) {
	function Channel() {
		this.handlers = [];
		this.fired = false;
	}
	Channel.prototype.subscribe = function (handler) {
		if (this.fired) handler(); else this.handlers.push(handler);
	};
	Channel.prototype.fire = function () {
		this.fired = true;
		var handlers = this.handlers;
		this.handlers = [];
		for (var i = 0; i < handlers.length; i++) handlers[i]();
	};
	exports.onNativeReady = new Channel();
	exports.onNativeReady.subscribe(function () {
		var event = document.createEvent("Event");
		event.initEvent("deviceready", false, false);
		document.dispatchEvent(event);
	});
});
