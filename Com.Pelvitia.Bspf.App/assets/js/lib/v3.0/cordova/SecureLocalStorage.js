/*
 * Module "SecureLocalStorage": the page side of the SecureLocalStorage plugin, the HTML app's encrypted storage.
 * executeSql names a callback of this module; the plugin answers it with completeQuery(callback, rows) or
 * failQuery(message, callback).
 */
cordova.define("SecureLocalStorage", function (require, exports) {
	var queries = {}, nextId = 0;

	function exec(action, args, success, fail) {
		cordova.exec(success, fail, "SecureLocalStorage", action, args);
	}

	function take(callback) {
		var query = queries[callback];
		delete queries[callback];
		return query || {};
	}

	/** Opens the storage of the HTML app this page belongs to. */
	exports.openDatabase = function (success, fail) {
		exec("openDatabase", [location.href, "", "", ""], success, fail);
	};
	/** Runs a statement; params are its values, success receives the rows. */
	exports.executeSql = function (sql, params, success, fail) {
		var callback = "SecureLocalStorage" + (nextId++);
		queries[callback] = { success: success, fail: fail };
		exec("executeSql", [sql, JSON.stringify(params || []), callback], null, fail);
	};
	exports.setpwd = function (user, password, success, fail) {
		exec("setpwd", [user, password], success, fail);
	};
	exports.clearpwd = function (success, fail) {
		exec("clearpwd", [], success, fail);
	};
	exports.clear = function (success, fail) {
		exec("clear", [], success, fail);
	};
	exports.completeQuery = function (callback, rows) {
		var query = take(callback);
		if (query.success) query.success(rows);
	};
	exports.failQuery = function (message, callback) {
		var query = take(callback);
		if (query.fail) query.fail(message);
	};
});
