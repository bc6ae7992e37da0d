/*
 * Helpers shared by the client's own pages: call a Bspf action and render a list.
 */
var page = {
	/** Calls a Bspf action with an argument object; done receives the result, or the error status. */
	action: function (name, argument, done) {
		cordova.exec(function (res) {
			if (res && res.status && res.status.failure) {
				page.message(res.status.message || ("Error " + res.status.code));
			} else {
				done(res ? res.result : null);
			}
		}, function (err) {
			page.message((err && err.status && err.status.message) || "Error");
		}, "Bspf", name, [JSON.stringify({ method: name, argument: argument })]);
	},
	message: function (text) {
		document.getElementById("message").textContent = text;
	},
	/** Fills the list element with one row per item: its label and the given buttons. */
	list: function (items, label, buttons) {
		var ul = document.getElementById("list");
		ul.innerHTML = "";
		(items || []).forEach(function (item) {
			var li = document.createElement("li");
			li.appendChild(document.createTextNode(label(item) + " "));
			(buttons || []).forEach(function (b) {
				var button = document.createElement("button");
				button.textContent = b.text;
				button.onclick = function () { b.click(item); };
				li.appendChild(button);
			});
			ul.appendChild(li);
		});
		if (!items || items.length === 0) page.message(bspf.MessageResources ? bspf.MessageResources.warn_content_not_found : "");
	},
	ready: function (f) {
		document.addEventListener("deviceready", f, false);
	}
};
