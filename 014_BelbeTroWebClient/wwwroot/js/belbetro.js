// Browser functions the client calls through IJSRuntime.
(function () {
    function base64ToBytes(base64) {
        const binary = atob(base64 || "");
        const bytes = new Uint8Array(binary.length);
        for (let i = 0; i < binary.length; i++) bytes[i] = binary.charCodeAt(i);
        return bytes;
    }

    function saveBlob(fileName, blob) {
        const url = URL.createObjectURL(blob);
        const link = document.createElement("a");
        link.href = url;
        link.download = fileName || "download";
        document.body.appendChild(link);
        link.click();
        link.remove();
        setTimeout(() => URL.revokeObjectURL(url), 10000);
    }

    // Signed-in sessions live in localStorage under the keys AuthStore passes.
    window.belbeTroAuth = {
        get: key => localStorage.getItem(key),
        set: (key, value) => localStorage.setItem(key, value),
        remove: key => localStorage.removeItem(key)
    };

    // File content arrives as base64 with its name and media type.
    window.belbeTroFiles = {
        download: (fileName, contentType, base64) =>
            saveBlob(fileName, new Blob([base64ToBytes(base64)], { type: contentType || "application/octet-stream" })),
        open: (fileName, contentType, base64) => {
            const blob = new Blob([base64ToBytes(base64)], { type: contentType || "application/octet-stream" });
            const url = URL.createObjectURL(blob);
            if (!window.open(url, "_blank")) saveBlob(fileName, blob);
            setTimeout(() => URL.revokeObjectURL(url), 60000);
        }
    };

    // Prints once every image inside the selected area has loaded (or failed).
    window.belbeTroPrint = {
        whenImagesReady: async selector => {
            const root = document.querySelector(selector) || document;
            const images = Array.from(root.querySelectorAll("img"));
            await Promise.all(images.map(image => image.complete
                ? Promise.resolve()
                : new Promise(resolve => { image.addEventListener("load", resolve, { once: true }); image.addEventListener("error", resolve, { once: true }); })));
            window.print();
        }
    };

    // A null key clears the named theme and leaves the default one.
    window.belbeTroTheme = {
        apply: key => {
            if (key) document.documentElement.setAttribute("data-theme", key);
            else document.documentElement.removeAttribute("data-theme");
        }
    };

    // Speech recognition through the browser's own engine, where it has one.
    let recognition = null;
    window.belbeTroVoice = {
        isSupported: () => !!(window.SpeechRecognition || window.webkitSpeechRecognition),
        start: (language, dotNetRef) => {
            const Recognition = window.SpeechRecognition || window.webkitSpeechRecognition;
            if (!Recognition) return { ok: false, error: "Speech recognition is not available in this browser." };
            try {
                if (recognition) recognition.abort();
                recognition = new Recognition();
                recognition.lang = language || "en-US";
                recognition.continuous = true;
                recognition.interimResults = true;
                recognition.onresult = event => {
                    let finalChunk = "", interimChunk = "";
                    for (let i = event.resultIndex; i < event.results.length; i++) {
                        const text = event.results[i][0].transcript;
                        if (event.results[i].isFinal) finalChunk += text; else interimChunk += text;
                    }
                    dotNetRef.invokeMethodAsync("OnSpeechResult", finalChunk, interimChunk);
                };
                recognition.onerror = event => dotNetRef.invokeMethodAsync("OnSpeechError", event.error || "unknown");
                recognition.onend = () => { recognition = null; dotNetRef.invokeMethodAsync("OnSpeechEnded"); };
                recognition.start();
                return { ok: true, error: null };
            } catch (error) {
                recognition = null;
                return { ok: false, error: error && error.message ? error.message : String(error) };
            }
        },
        stop: () => { if (recognition) recognition.stop(); }
    };

    // Stand-in for the analytics service: page views are accepted and nothing is sent.
    window.belbeTroAnalytics = {
        pageView: (url, path) => { }
    };

    // Rows are objects keyed by column name; they are written as an HTML table Excel opens.
    window.downloadExcelData = (fileName, rows) => {
        const escape = value => String(value ?? "").replace(/&/g, "&amp;").replace(/</g, "&lt;").replace(/>/g, "&gt;");
        const columns = [];
        (rows || []).forEach(row => Object.keys(row || {}).forEach(key => { if (!columns.includes(key)) columns.push(key); }));
        const body = (rows || []).map(row => "<tr>" + columns.map(column => "<td>" + escape((row || {})[column]) + "</td>").join("") + "</tr>").join("");
        const html = "<html><head><meta charset=\"utf-8\"></head><body><table><thead><tr>" + columns.map(column => "<th>" + escape(column) + "</th>").join("") + "</tr></thead><tbody>" + body + "</tbody></table></body></html>";
        saveBlob((fileName || "export.xlsx").replace(/\.xlsx$/i, ".xls"), new Blob([html], { type: "application/vnd.ms-excel" }));
    };
})();
