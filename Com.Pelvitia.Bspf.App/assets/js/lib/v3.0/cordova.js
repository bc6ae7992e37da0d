/*
 * The page side of the Cordova-style bridge of the client.
 * exec(success, fail, service, action, args) posts "<Service>/<action>/<callbackId>/<JSON args>" to the native
 * window.external.Notify, the callback id added as the last argument (the plugins answer to it); the native
 * side answers with cordova.callbackFromNative(callbackId, status, message), status 1 meaning OK. Modules are
 * defined with cordova.define and read with cordova.require; the files of the cordova/ folder are appended to
 * this one by the client's server.
 */
(function (window) {
	var modules = {}, factories = {}, callbacks = {}, nextId = 0;

	var cordova = {
		define: function (id, factory) {
			factories[id] = factory;
		},
		require: function (id) {
			if (!(id in modules)) {
				var module = { exports: {} };
				factories[id](cordova.require, module.exports, module);
				modules[id] = module.exports;
			}
			return modules[id];
		},
		exec: function (success, fail, service, action, args) {
			var callbackId = service + (nextId++);
			callbacks[callbackId] = { success: success, fail: fail };
			window.external.Notify(service + "/" + action + "/" + callbackId + "/" + JSON.stringify((args || []).concat([callbackId])));
		},
		callbackFromNative: function (callbackId, status, message) {
			var callback = callbacks[callbackId];
			if (!callback) {
				return;
			}
			delete callbacks[callbackId];
			if (typeof message === "string") {
				try { message = JSON.parse(message); } catch (e) { }
			}
			var handler = status === 1 ? callback.success : callback.fail;
			if (handler) {
				handler(message);
			}
		}
	};

	window.cordova = cordova;
})(window);
